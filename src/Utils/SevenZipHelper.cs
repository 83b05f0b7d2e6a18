/*
 * Wraps the SevenZipSharp library. The static constructor points it at the 7z.dll that matches the
 * process bitness, CheckSum tests an archive's integrity, and Extractor unpacks an archive on its
 * own thread. Extractor forwards the library's progress and per-file events to its own events and
 * turns cancellation into a per-file cancel flag. Cancellation can come from Cancel, from
 * application exit through a keyed exit listener, or from any exception while opening or
 * extracting, which raises ExtractionCanceled instead of ExtractionFinished.
 */
using System;
using SevenZip;
using System.IO.Ports;
using quant.Models;
using System.Threading;

namespace quant.Utils
{
    class SevenZipHelper
    {
        static SevenZipHelper()
        {
            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, and the native library
            // loaded must match that bitness.
            if (IntPtr.Size == 4)
            {
                SevenZip.SevenZipBase.SetLibraryPath(@"x86\\7z.dll");
            }
            else
            {
                SevenZip.SevenZipBase.SetLibraryPath(@"x64\\7z.dll");
            }
        }

        public static Extractor Extract(string sourceFilePath, string targetPath)
        {
            return new Extractor(sourceFilePath, targetPath);
        }

        public static bool CheckSum(string sourceFilePath)
        {
            // The extractor is disposed on return, which releases the archive file.
            using (SevenZipExtractor sevenZipExtractor = new SevenZipExtractor(sourceFilePath))
            {
                return sevenZipExtractor.Check();
            }
        }

        public class Extractor
        {
            public delegate void ExtractingHandler(object sender, ProgressEventArgs progress);
            public delegate void FileExtractionStartedHandler(object sender, FileInfoEventArgs fileInfo);
            public delegate void FileExtractionFinishedHandler(object sender, FileInfoEventArgs fileInfo);
            public delegate void FileExistsHandler(object sender, FileOverwriteEventArgs fileInfo);
            public delegate void ExtractionFinishedHandler(object sender, EventArgs args);
            public delegate void ExtractionCanceledHandler(object sender, EventArgs args);

            public event ExtractingHandler Extracting;
            public event FileExtractionStartedHandler FileExtractionStarted;
            public event FileExtractionFinishedHandler FileExtractionFinished;
            public event FileExistsHandler FileExists;
            public event ExtractionFinishedHandler ExtractionFinished;
            public event ExtractionCanceledHandler ExtractionCanceled;

            /// <summary>
            /// Milliseconds at construction, used as the base for GetDuration.
            /// </summary>
            private double startTime;
            /// <summary>
            /// Written by Cancel and by the exit listener, and read on the extraction thread at
            /// each file start.
            /// </summary>
            private bool isCanceled;
            private uint filesCount;
            private long packedSize;
            private long unpackedSize;


            /// <summary>
            /// These three values stay zero until the worker thread has opened the archive.
            /// </summary>
            public uint FilesCount
            {
                get { return filesCount; }
            }

            public long PackedSize
            {
                get { return packedSize; }
            }

            public long UnpackedSize
            {
                get { return unpackedSize; }
            }

            public Extractor(string sourceFilePath, string targetPath)
            {
                isCanceled = false;
                startTime = DateTimeHelper.GetCurrentTimeInMilliseconds();
                // Extraction starts at once, in the constructor, on a new thread; ExtractArchive
                // blocks that thread, not the caller.
                Thread thread = new Thread(() =>
                {
                    // On application exit the flag is set, so the next file start cancels the
                    // extraction.
                    AppExitHelper.AddAppExitListenerByKey("SevenZipHelper", () =>
                    {
                        isCanceled = true;
                    });

                    try
                    {
                        using (var extr = new SevenZipExtractor(sourceFilePath))
                        {
                            filesCount = extr.FilesCount;
                            packedSize = extr.PackedSize;
                            unpackedSize = extr.UnpackedSize;
                            extr.Extracting += onExtracting;
                            extr.ExtractionFinished += onExtractionFinished;
                            extr.FileExtractionStarted += onFileExtractionStarted;
                            extr.FileExtractionFinished += onFileExtractionFinished;
                            extr.FileExists += onFileExists;
                            extr.PreserveDirectoryStructure = true;
                            // Writes into targetPath and keeps the archive's folder layout.
                            extr.ExtractArchive(targetPath);
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure is reported as a cancellation, with this Extractor as
                        // sender, after the exit listener is dropped.
                        AppExitHelper.RemoveAppExitListenerByKey("SevenZipHelper");
                        ExtractionCanceled?.Invoke(this, EventArgs.Empty);
                    }
                });
                thread.Start();
            }

            private void onExtracting(object sender, ProgressEventArgs progress)
            {
                Extracting?.Invoke(sender, progress);
            }

            private void onFileExtractionStarted(object sender, FileInfoEventArgs fileInfo)
            {
                // The flag reaches the library through fileInfo.Cancel; while it is set, each file
                // start also raises ExtractionCanceled.
                fileInfo.Cancel = isCanceled;
                FileExtractionStarted?.Invoke(sender, fileInfo);

                if (isCanceled)
                {
                    ExtractionCanceled?.Invoke(sender, fileInfo);
                }
            }

            private void onFileExtractionFinished(object sender, FileInfoEventArgs fileInfo)
            {
                FileExtractionFinished?.Invoke(sender, fileInfo);
            }

            private void onFileExists(object sender, FileOverwriteEventArgs fileInfo)
            {
                FileExists?.Invoke(sender, fileInfo);
            }

            private void onExtractionFinished(object sender, EventArgs args)
            {
                // The exit listener is removed once extraction ends, so it does not outlive this
                // job.
                AppExitHelper.RemoveAppExitListenerByKey("SevenZipHelper");
                ExtractionFinished?.Invoke(sender, args);
            }

            public double GetDuration()
            {
                return DateTimeHelper.GetCurrentTimeInMilliseconds() - startTime;
            }

            /// <summary>
            /// Takes effect at the next file start, not in the middle of a file.
            /// </summary>
            public void Cancel()
            {
                isCanceled = true;
            }
        }
    }
}
