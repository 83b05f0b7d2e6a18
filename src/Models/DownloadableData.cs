/*
 * Base for a data file that must be bought before it can be downloaded. It holds the key and the
 * purchase flag and checks the disk lazily to see whether the file is present. Subclasses supply
 * the folder, file name, URL and prices. Download starts an HttpDownloader only after its
 * purchase, already-downloaded and path checks pass, and the downloader's events update the
 * download flag or delete a partial file.
 */
using AltoHttp;
using quant.Utils;
using System;
using System.IO;

namespace quant.Models
{
    abstract class DownloadableData
    {
        private string key;

        private bool isPurchased;

        /// <summary>
        /// Null means not yet checked. The first IsDownloaded read fills it from the disk;
        /// Download's completion handler, ClearDownloadFiles and the setter overwrite it later.
        /// </summary>
        private bool? isDownloaded;

        public string Key
        {
            get => key;
        }

        public bool IsPurchased
        {
            get => isPurchased;
        }

        /// <summary>
        /// File.Exists runs only on the first read and the result is cached, so a file added or
        /// removed by other means afterwards is not noticed until the flag is set again.
        /// </summary>
        public bool IsDownloaded
        {
            get
            {
                if (isDownloaded != null) return (bool)isDownloaded;
                isDownloaded = File.Exists(FullFileName);
                return (bool)isDownloaded;
            }
            set => isDownloaded = value;
        }

        public abstract string Type
        {
            get;
        }

        public abstract string Path
        {
            get;
        }

        public abstract string Name
        {
            get;
        }

        public abstract string FileName
        {
            get;
        }

        /// <summary>
        /// The parts are joined with a backslash: Path "C:\d" and FileName "k.gz" give "C:\d\k.gz".
        /// IsFileInsidePath checks that this result stays under Path.
        /// </summary>
        public string FullFileName
        {
            get => Path + "\\" + FileName;
        }

        public abstract string DownloadUrl
        {
            get;
        }

        [Obsolete("执行很慢，可能造成UI线程的卡顿，建议使用 CheckSumAsync 方法。")]
        public abstract bool IsIntegrate
        {
            get;
        }

        public abstract int Size
        {
            get;
        }

        public abstract int QCoin
        {
            get;
        }

        public abstract int Points
        {
            get;
        }

        /// <summary>
        /// The download state starts unknown so that the first IsDownloaded read goes to the disk.
        /// </summary>
        public DownloadableData(string key, bool isPurchased)
        {
            this.key = key;

            this.isPurchased = isPurchased;

            isDownloaded = null;
        }

        public abstract Promise<bool, string> Purchase();

        protected void SetIsPurchased(bool isPurchased)
        {
            this.isPurchased = isPurchased;
        }

        public abstract void CheckSumAsync(Action<bool> callback);

        /// <summary>
        /// The checks run in order: not purchased, already downloaded, then a file name that
        /// resolves outside Path. Each rejects before any folder is made or any transfer starts. On
        /// error or cancel the handlers delete the partial file, and on completion they mark the
        /// data as downloaded.
        /// </summary>
        public Promise<HttpDownloader, string> Download()
        {
            return new Promise<HttpDownloader, string>((Action<HttpDownloader> resolve, Action<string> reject) =>
            {
                if (!IsPurchased)
                {
                    reject("您还未购买此数据。");
                    return;
                }
                if (IsDownloaded)
                {
                    reject("您已经下载过此数据。");
                    return;
                }
                if (!IsFileInsidePath())
                {
                    reject("下载失败，请稍后再试。");
                    return;
                }
                
                try
                {
                    if (!Directory.Exists(Path))
                    {
                        Directory.CreateDirectory(Path);
                    }

                    HttpDownloader downloader = DownloadHelper.download(DownloadUrl, FullFileName);
                    downloader.DownloadErrorOccured += (object sender, DownloadErrorOccuredEventArgs e) =>
                    {
                        ClearDownloadFiles();
                    };
                    downloader.DownloadCancelled += (object sender, EventArgs e) =>
                    {
                        ClearDownloadFiles();
                    };
                    downloader.DownloadCompleted += (object sender, EventArgs e) =>
                    {
                        isDownloaded = true;
                    };

                    resolve(downloader);
                }
                catch
                {
                    // Any exception while creating the folder or starting the downloader gets the
                    // same generic rejection as the failed path check.
                    reject("下载失败，请稍后再试。");
                }
            });
        }
        /// <summary>
        /// Returns false without touching the disk when the file name escapes Path or when deletion
        /// throws. Otherwise it deletes the file if present and marks the data as not downloaded,
        /// which lets a later Download pass its check.
        /// </summary>
        public bool ClearDownloadFiles()
        {
            if (!IsFileInsidePath())
                return false;
            try
            {
                if (File.Exists(FullFileName))
                    File.Delete(FullFileName);
                isDownloaded = false;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Both paths are made absolute before comparing, so ".." segments in FileName are resolved
        /// first. A separator is added to the base so that a folder named "data2" does not pass as
        /// being inside "data". The comparison ignores case, and any path error counts as outside.
        /// </summary>
        private bool IsFileInsidePath()
        {
            try
            {
                string baseDir = System.IO.Path.GetFullPath(Path).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                string fullName = System.IO.Path.GetFullPath(FullFileName);
                return fullName.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        public override string ToString()
        {
            // IsIntegrate is printed as fixed text, so ToString never runs the slow checksum.
            return "Key: " + Key + "\nIsPurchased: " + IsPurchased + "\nIsDownloaded: " + IsDownloaded + "\nType: " + Type + "\nPath: " + Path + "\nFileName: " + FileName + "\nDownloadUrl: " + DownloadUrl + "\nIsIntegrate: " + "unknown" + "\nSize: " + Size + "\nQCoin: " + QCoin + "\nPoints: " + Points;
        }
    }
}
