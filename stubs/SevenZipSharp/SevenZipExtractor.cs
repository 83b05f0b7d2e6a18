// Stand-in for SevenZipSharp's SevenZipExtractor: checks, measures and extracts a 7z archive, handing
// the reading and unpacking on to SharpCompress.
using System;
using System.IO;
using System.Linq;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Common;
using SharpCompress.Crypto;
using SharpCompress.Readers;

namespace SevenZip
{
    public sealed class SevenZipExtractor : SevenZipBase, IDisposable
    {
        private readonly string archiveFullName;

        public event EventHandler<ProgressEventArgs> Extracting;
        public event EventHandler ExtractionFinished;
        public event EventHandler<FileInfoEventArgs> FileExtractionStarted;
        public event EventHandler<FileInfoEventArgs> FileExtractionFinished;
        public event EventHandler<FileOverwriteEventArgs> FileExists;

        public SevenZipExtractor(string archiveFullName)
        {
            this.archiveFullName = archiveFullName;
        }

        public bool PreserveDirectoryStructure { get; set; } = true;

        // Nothing stays open: each member opens the archive and closes it before it returns.
        public void Dispose()
        {
        }

        public uint FilesCount
        {
            get
            {
                using (var archive = SevenZipArchive.Open(archiveFullName))
                {
                    return (uint)archive.Entries.Count();
                }
            }
        }

        public long PackedSize
        {
            get { return new FileInfo(archiveFullName).Length; }
        }

        public long UnpackedSize
        {
            get
            {
                using (var archive = SevenZipArchive.Open(archiveFullName))
                {
                    return archive.TotalUncompressSize;
                }
            }
        }

        /// <summary>
        /// Unpacks every file to nowhere, comparing its CRC with the archive's; false if the archive
        /// cannot be read or is damaged.
        /// </summary>
        public bool Check()
        {
            try
            {
                using (var archive = SevenZipArchive.Open(archiveFullName))
                using (var reader = archive.ExtractAllEntries())
                {
                    while (reader.MoveToNextEntry())
                    {
                        if (!reader.Entry.IsDirectory)
                        {
                            var crcStream = new Crc32Stream(Stream.Null);
                            reader.WriteEntryTo(crcStream);
                            if (reader.Entry.Crc != 0 && crcStream.Crc != (uint)reader.Entry.Crc)
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void ExtractArchive(string directory)
        {
            try
            {
                Directory.CreateDirectory(directory);
                using (var archive = SevenZipArchive.Open(archiveFullName))
                using (var reader = archive.ExtractAllEntries())
                {
                    var options = new ExtractionOptions { ExtractFullPath = PreserveDirectoryStructure, Overwrite = true };
                    while (reader.MoveToNextEntry())
                    {
                        var entry = reader.Entry;
                        if (entry.IsDirectory)
                        {
                            if (PreserveDirectoryStructure)
                            {
                                Directory.CreateDirectory(Path.Combine(directory, entry.Key));
                            }
                            continue;
                        }
                        // These arguments carry no details of the file, and Extracting below gets
                        // empty progress arguments once per file; SevenZipSharp fills in the
                        // archive entry and the percent done.
                        var fileInfo = new FileInfoEventArgs();
                        FileExtractionStarted?.Invoke(this, fileInfo);
                        if (fileInfo.Cancel)
                        {
                            break;
                        }
                        if (File.Exists(Path.Combine(directory, PreserveDirectoryStructure ? entry.Key : Path.GetFileName(entry.Key))))
                        {
                            // The handler's arguments are ignored here and the file is always
                            // overwritten, unlike SevenZipSharp, whose FileExists handler can give
                            // another file name or cancel.
                            FileExists?.Invoke(this, new FileOverwriteEventArgs());
                        }
                        reader.WriteEntryToDirectory(directory, options);
                        FileExtractionFinished?.Invoke(this, fileInfo);
                        Extracting?.Invoke(this, new ProgressEventArgs());
                    }
                }
            }
            finally
            {
                ExtractionFinished?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
