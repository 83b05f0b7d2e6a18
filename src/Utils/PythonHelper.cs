/*
 * Manages a bundled Python runtime: it downloads the runtime's 7z archive to the download cache,
 * extracts it into the tools folder, deletes it, measures its size and launches scripts with it.
 * Download and install each guard against overlapping calls with a static flag, which events on
 * the returned downloader or extractor reset. InstallAIPackage needs the archive from a finished
 * download, and Run needs the extracted python.exe. Run starts the interpreter with redirected
 * output, streams each line to a callback and records the process by id. The record is removed
 * when the process exits, and recorded processes still running are killed when the application
 * exits.
 */
using AltoHttp;
using quant.Models;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace quant.Utils
{
    class PythonHelper
    {
        private static readonly string AIWebPath;
        private static readonly string AICachePath;
        private static readonly string AIPath;
        private static readonly string PythonAppPath;
        /// <summary>
        /// Set while a download or extraction is in progress, and reset only by the matching
        /// downloader or extractor event.
        /// </summary>
        private static bool isDownloadingAIPackage;
        private static bool isInstallingAIPackage;
        /// <summary>
        /// Processes started by Run, keyed by OS process id, so that exit handling and shutdown can
        /// find them.
        /// </summary>
        private static Dictionary<int, Process> processesById;

        static PythonHelper()
        {
            AIWebPath = "http://app.downloads.example/AIPackage.7z";
            AICachePath = Cache.DownloadPath + "\\AIPackage.7z";
            AIPath = ToolsPath.BasePath + "\\AI";
            PythonAppPath = AIPath + "\\AIPackage\\python.exe";
            isDownloadingAIPackage = false;
            isInstallingAIPackage = false;
            processesById = new Dictionary<int, Process>();

            // Registered once, in the static constructor, so every process still recorded is
            // killed when the app exits.
            AppExitHelper.AddAppExitListener(() =>
            {
                TerminateAllProcessess();
            });
        }

        public static bool CheckIsAIPackageInstalled()
        {
            if (!Directory.Exists(AIPath))
            {
                return false;
            }
            return true;
        }

        public static HttpDownloader DownloadAIPackage(bool isForced = false)
        {
            // A second call during a download throws instead of starting a parallel download to
            // the same cache file.
            if (isDownloadingAIPackage)
            {
                throw new Exception("当前正在下载AI包。");
            }

            bool isExisted = CheckIsAIPackageInstalled();

            // When the runtime is already installed and the download is not forced, there is
            // nothing to download, and the caller gets null instead of a downloader.
            if (isExisted && !isForced)
            {
                return null;
            }

            if (isExisted)
            {
                // A forced download first removes the existing install, so
                // CheckIsAIPackageInstalled reports false until a later extraction recreates the
                // folder.
                Directory.Delete(AIPath, true);
            }

            isDownloadingAIPackage = true;

            HttpDownloader downloader = DownloadHelper.download(AIWebPath, AICachePath);
            // Each of the three end states clears the flag, so a cancelled or failed download can
            // be started again.
            downloader.DownloadCancelled += (sender, e) =>
            {
                isDownloadingAIPackage = false;
            };

            downloader.DownloadCompleted += (sender, e) =>
            {
                isDownloadingAIPackage = false;
            };

            downloader.DownloadErrorOccured += (sender, e) =>
            {
                isDownloadingAIPackage = false;
            };

            return downloader;
        }

        public static SevenZipHelper.Extractor InstallAIPackage()
        {
            if (isInstallingAIPackage)
            {
                throw new Exception("当前正在安装AI包");
            }

            // Without the downloaded archive there is nothing to extract, so null is returned
            // instead of an extractor.
            if (!File.Exists(AICachePath))
            {
                return null;
            }

            isInstallingAIPackage = true;
            // Captured by both handlers below: it is set on cancellation, so the finish handler
            // removes the partly extracted folder.
            bool isCanceled = false;
            SevenZipHelper.Extractor extractor = SevenZipHelper.Extract(AICachePath, AIPath);
            extractor.ExtractionCanceled += (object sender, EventArgs info) =>
            {
                isCanceled = true;
            };
            extractor.ExtractionFinished += (object sender, EventArgs e) =>
            {
                isInstallingAIPackage = false;
                if (isCanceled && Directory.Exists(AIPath))
                {
                    Directory.Delete(AIPath, true);
                }
            };
            return extractor;
        }


        public static void UninstallAIPackage(Action callback)
        {
            // Deletion runs on a background thread. Any error is swallowed, and the callback still
            // runs from finally, on that thread, whether or not the folder was removed.
            Thread thread = new Thread(() =>
            {
                try
                {
                    if (Directory.Exists(AIPath))
                    {
                        Directory.Delete(AIPath, true);
                    }
                }
                catch
                {

                }
                finally
                {
                    callback?.Invoke();
                }
            });
            thread.Start();
        }

        public static bool IsAIPackageInstalled()
        {
            return Directory.Exists(AIPath);
        }

        public static long GetAIFileCacheSize()
        {
            return Utils.GetDirectoryBytes(AIPath);
        }

        public static void GetAIFileCacheSizeAsync(Action<long> callback)
        {
            Utils.GetDirectoryBytesAsync(AIPath, callback);
        }

        public static Process Run(string filePath, Action<string, bool> outputCallback, Action exitedCallback)
        {
            // Passes the script path and the data folder, with a trailing backslash, as two quoted
            // arguments; UTF-8 is set on both redirected streams so non-ASCII output decodes
            // correctly.
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = PythonAppPath,  // 你想要运行的exe程序
                Arguments = QuoteArgument(filePath) + " " + QuoteArgument(DownloadModel.basePath + "\\"),  // 你想要传递给exe的参数
                CreateNoWindow = true,  // 不创建新窗口
                UseShellExecute = false,  // 不使用shell启动进程
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8,
                RedirectStandardOutput = true,  // 重定向标准输出
                RedirectStandardError = true //重定向标准错误输出
            };
            Process process = new Process
            {
                StartInfo = startInfo,
                EnableRaisingEvents = true, // 允许Exited事件触发
            };

            // The bool tells stderr (true) from stdout (false). Both local base paths are stripped
            // from each line, and a null line, which marks the end of a stream, is forwarded as an
            // empty string.
            process.ErrorDataReceived += (sender, e) => outputCallback?.Invoke(e.Data == null ? "" : e.Data.Replace(AIHelper.basePath, "").Replace(AIPath,""), true);
            process.OutputDataReceived += (sender, e) => outputCallback?.Invoke(e.Data == null ? "" : e.Data.Replace(AIHelper.basePath, "").Replace(AIPath, ""), false);
            process.Exited += (sender, e) =>
            {
                DeleteProcessRecord(sender as Process);
                exitedCallback?.Invoke();
            };
            // Output reading can only begin after Start, and the process id used as the record key
            // is only available once the process is running.
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            RecordProcess(process);

            return process;
        }

        /// <summary>
        /// Quotes one argument so that the Windows command-line parser gives it back unchanged;
        /// backslashes are literal except before a quote. Example: a"b becomes "a\"b", and C:\dir\
        /// becomes "C:\dir\\".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
            {
                return "\"\"";
            }

            StringBuilder builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Before a quote, the preceding backslashes are doubled and one more is added to
                // escape the quote; before any other character, backslashes are kept as they are.
                builder.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                builder.Append(c);
            }
            // Trailing backslashes are doubled so that they do not escape the closing quote.
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        private static void RecordProcess(Process process)
        {
            processesById[process.Id] = process;
        }

        private static void DeleteProcessRecord(Process process)
        {
            if (processesById.ContainsKey(process.Id))
            {
                processesById.Remove(process.Id);
            }
        }

        private static void TerminateProcess(Process process)
        {
            if (!process.HasExited)
            {
                process.Kill();
            }

            if (processesById.ContainsKey(process.Id))
            {
                processesById.Remove(process.Id);
            }
        }

        /// <summary>
        /// Kills each recorded process that is still running, then empties the whole table.
        /// </summary>
        private static void TerminateAllProcessess()
        {
            foreach (Process process in processesById.Values)
            {
                if (!process.HasExited)
                {
                    process.Kill();
                }
            }
            processesById.Clear();
        }
    }

}
