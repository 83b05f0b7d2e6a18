/*
 * Measures and empties the download cache directory, with blocking and background-thread variants,
 * and starts HTTP downloads through AltoHttp's HttpDownloader.
 */
using AltoHttp;
using System;
using System.IO;
using System.Threading;

namespace quant.Utils
{
    class DownloadHelper
    {
        public static readonly string baseCachePath = Cache.DownloadPath;   // 下载路径

        // 获取缓存文件总大小，以byte为单位
        public static long GetFileCacheBytes()
        {
            return GetFileCacheBytes(baseCachePath);
        }

        // 获取缓存目录中文件总大小，以byte为单位
        public static long GetFileCacheBytes(string cachePath)
        {
            try
            {
                long size = 0;
                var cacheEntries = Directory.GetFileSystemEntries(cachePath);
                foreach (var entry in cacheEntries)
                {
                    if (File.Exists(entry))
                    {
                        size += new FileInfo(entry).Length;
                    }
                }
                return size;
            }
            catch
            {
                return 0;
            }
        }

        // 获取缓存文件总大小，异步，以byte为单位
        public static void GetFileCacheBytesAsync(Action<long> callback)
        {
            // With no callback there is nothing to report, so no thread is started; otherwise the
            // callback runs on the new thread, not on the caller's.
            if (callback == null) { return; }
            new Thread(() =>
            {
                callback(GetFileCacheBytes());
            }).Start();
        }

        // 清空缓存
        public static void ClearFileCache()
        {
            ClearFileCache(baseCachePath);
        }

        // 清空缓存目录
        public static void ClearFileCache(string cachePath)
        {
            try
            {
                var cacheEntries = Directory.GetFileSystemEntries(cachePath);
                foreach (var entry in cacheEntries)
                {
                    try
                    {
                        if (File.Exists(entry))
                        {
                            File.Delete(entry);
                        }
                        else
                        {
                            Directory.Delete(entry, true);
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        // 清空缓存，异步
        public static void ClearFileCacheAsync(Action callback)
        {
            // The callback runs on the worker thread after clearing finishes, even if some entries
            // could not be deleted.
            new Thread(() =>
            {
                ClearFileCache();
                if (callback != null) { callback(); }
            }).Start();
        }

        /// <summary>
        /// Returns the downloader already started so the caller can track or control it.
        /// </summary>
        public static HttpDownloader download(string sourceUrl, string destPath)
        {
            HttpDownloader http_downloader = new HttpDownloader(sourceUrl, destPath);
            http_downloader.Start();
            return http_downloader;
        }
    }
}
