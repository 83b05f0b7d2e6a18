/*
 * Reports the storage used by the API cache, image cache, download files and AI data, and runs the
 * commands that clear them or uninstall the AI package. Sizes are kept as byte counts and turned
 * into text by GetSizeForShow, with -1 meaning a size is still being computed. RefreshById reloads
 * the counts at most once a minute unless forced; the API and download counts are read directly,
 * while the image and AI sizes arrive later through callbacks that raise their own change
 * notifications. Each clear command goes through ShowAlert, which asks for confirmation, shows a
 * loading prompt and reports back whether the work ran.
 */
using quant.Utils;
using System;
using System.Windows;
using System.Windows.Input;

namespace quant.ViewModels.Settings
{
    class SettingsStorageViewModel : ViewModelBase, common.IRefreshable
    {
        /// <summary>
        /// Milliseconds from DateTimeHelper at the last real refresh; 0 until the first one.
        /// </summary>
        private double lastRefreshTime;
        private long internetCacheBytes;
        private long imageCacheBytes;
        private long downloadCacheBytes;
        /// <summary>
        /// Starts at -1 so AIDataSize shows the computing text until the first size arrives.
        /// </summary>
        private long aiDataBytes = -1;

        public string InternetCacheSize
        {
            get
            {
                return GetSizeForShow(internetCacheBytes);
            }
        }

        public string ImageCacheSize
        {
            get
            {
                return GetSizeForShow(imageCacheBytes);
            }
        }

        public string DownloadCacheSize
        {
            get
            {
                return GetSizeForShow(downloadCacheBytes);
            }
        }

        /// <summary>
        /// The total is recomputed from the three fields on each read, so whoever changes one of
        /// them must also notify "CacheSize".
        /// </summary>
        public string CacheSize
        {
            get
            {
                return GetSizeForShow(internetCacheBytes + imageCacheBytes + downloadCacheBytes);
            }
        }

        /// <summary>
        /// Asked of PythonHelper on each read rather than stored, so raising its change
        /// notification after a refresh or uninstall is enough to update bindings.
        /// </summary>
        public bool IsAIPackageInstalled
        {
            get
            {
                return PythonHelper.IsAIPackageInstalled();
            }
        }

        public string AIDataSize
        {
            get
            {
                return GetSizeForShow(aiDataBytes);
            }
        }

        public string AIButtonTitle
        {
            get
            {
                return IsAIPackageInstalled ? "卸载" : "未安装";
            }
        }

        public SettingsStorageViewModel()
        {
            RefreshById();
        }
        public void RefreshById(string id = null, bool isForced = false)
        {
            double now = DateTimeHelper.GetCurrentTimeInMilliseconds();
            // The elapsed time is divided by 60000 to get minutes: a gap of 90000 ms gives 1.5 and
            // refreshes, while 30000 ms gives 0.5 and returns without change; isForced skips the
            // check.
            if (isForced || (now - lastRefreshTime) / 60000d >= 1)
            {
                lastRefreshTime = now;
                internetCacheBytes = SQLiteCache.GetApiCacheBytes();
                NotifyPropertyChanged("InternetCacheSize");
                // Set to -1 before the asynchronous count starts, so the view shows the computing
                // text until the callback stores the real size.
                imageCacheBytes = -1;
                NotifyPropertyChanged("ImageCacheSize");
                Action<long> clb = (long size) =>
                {
                    imageCacheBytes = size;
                    NotifyPropertyChanged("ImageCacheSize");
                    NotifyPropertyChanged("CacheSize");
                };
                ImageHelper.GetFileCacheBytesAsync(clb);
                downloadCacheBytes = DownloadHelper.GetFileCacheBytes();
                NotifyPropertyChanged("DownloadCacheSize");
                NotifyPropertyChanged("CacheSize");
                aiDataBytes = -1;
                NotifyPropertyChanged("IsAIPackageInstalled");
                NotifyPropertyChanged("AIDataSize");
                NotifyPropertyChanged("AIButtonTitle");
                PythonHelper.GetAIFileCacheSizeAsync((size) =>
                {
                    aiDataBytes = size;
                    NotifyPropertyChanged("IsAIPackageInstalled");
                    NotifyPropertyChanged("AIDataSize");
                    NotifyPropertyChanged("AIButtonTitle");
                });
            }
        }
        public string GetSizeForShow(long bytes)
        {
            // -1 is the pending sentinel. Below 1024 the raw count is shown; below 1 MiB integer
            // division drops the remainder, so 1536 bytes shows 1 KB; below 1 GiB one decimal is
            // kept, so 5242880 bytes shows 5.0 MB; anything larger keeps two decimals.
            if (bytes == -1)
            {
                return "计算中...";
            }
            if (bytes < 1024)
            {
                return bytes + " Bytes";
            }
            else if (bytes < 1024 * 1024)
            {
                return bytes / 1024 + " KB";
            }
            else if (bytes < 1024 * 1024 * 1024)
            {
                return (bytes / (1024 * 1024.0)).ToString("f1") + " MB";
            }
            else
            {
                return (bytes / (1024 * 1024 * 1024.0)).ToString("f2") + " GB";
            }
        }

        /// <summary>
        /// act receives a completion action and must invoke it when its work is done; only then is
        /// the success prompt shown and callback called with true. Answering No runs nothing and
        /// calls callback with false. ShowLoading gets int.MaxValue as its second argument, and
        /// within this method the loading prompt is replaced only inside the completion action.
        /// </summary>
        private void ShowAlert(string title, string message, string loadingText, string finishedText, Action<Action> act, Action<bool> callback)
        {
            if (MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                MainViewModel.PromptVM.ShowLoading(loadingText, int.MaxValue);
                act(() =>
                {
                    if (callback != null)
                    {
                        MainViewModel.PromptVM.ShowSuccess(finishedText);
                        callback(true);
                    }
                });
            }
            else
            {
                if (callback != null)
                {
                    callback(false);
                }
            }
        }

        public ICommand ClearInternetCacheCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    ShowAlert("清除网络缓存", "确定清除网络缓存？", "清除中", "清除完成", SQLiteCache.ClearApiCacheAsync, (bool success) =>
                    {
                        if (success)
                        {
                            // After the clear completes, the API cache size is read again rather
                            // than assumed to be zero.
                            internetCacheBytes = SQLiteCache.GetApiCacheBytes();
                            NotifyPropertyChanged("InternetCacheSize");
                            NotifyPropertyChanged("CacheSize");
                        }
                    });
                });
            }
        }

        public ICommand ClearImageCacheCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    ShowAlert("清除图片缓存", "确定清除图片缓存？", "清除中", "清除完成", ImageHelper.ClearFileCacheAsync, (bool success) =>
                    {
                        if (success)
                        {
                            // The image size is recounted asynchronously, the same way RefreshById
                            // does it.
                            imageCacheBytes = -1;
                            NotifyPropertyChanged("ImageCacheSize");
                            Action<long> clb = (long size) =>
                            {
                                imageCacheBytes = size;
                                NotifyPropertyChanged("ImageCacheSize");
                                NotifyPropertyChanged("CacheSize");
                            };
                            ImageHelper.GetFileCacheBytesAsync(clb);
                        }
                    });
                });
            }
        }

        public ICommand ClearDownloadCacheCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    ShowAlert("清除下载文件", "确定清除下载文件？", "清除中", "清除完成", DownloadHelper.ClearFileCacheAsync, (bool success) =>
                    {
                        if (success)
                        {
                            downloadCacheBytes = DownloadHelper.GetFileCacheBytes();
                            NotifyPropertyChanged("DownloadCacheSize");
                            NotifyPropertyChanged("CacheSize");
                        }
                    });
                });
            }
        }

        public ICommand ClearCacheCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    ShowAlert("清除缓存", "确定清除所有缓存文件？", "清除中", "清除完成", (Action callback) =>
                    {
                        // The three caches are cleared one after another on a new thread, and the
                        // completion action runs on that thread after the last one; the forced
                        // RefreshById then reloads every size.
                        new System.Threading.Thread(() =>
                        {
                            SQLiteCache.ClearApiCache();
                            ImageHelper.ClearFileCache();
                            DownloadHelper.ClearFileCache();
                            callback();
                        }).Start();
                    }, (bool success) =>
                    {
                        if (success)
                        {
                            RefreshById(null, true);
                        }
                    });
                });
            }
        }

        public ICommand UninstallAIPackageCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    ShowAlert("卸载人工智能模块", "确定卸载人工智能模块？", "卸载中", "卸载完成", PythonHelper.UninstallAIPackage, (bool success) =>
                    {
                        if (success)
                        {
                            // Forcing the refresh skips the one-minute check, so the AI size and
                            // button title update right after uninstalling.
                            RefreshById(null, true);
                        }
                    });
                });
            }
        }
    }
}
