/*
 * Drives a master-detail page for downloadable data. ListViewModel loads the available data
 * sources through a cached request and shows them as rows. Selecting a row raises
 * SelectedItemChanged, which the outer view model forwards to DetailViewModel.RefreshById with the
 * row's Id. DetailViewModel fetches the grouped StockData lists for that key and wraps each entry
 * in a DetailItemViewModel. Each detail row turns its DownloadableData flags into icon, subtitle
 * and price text, and its ClickCmd moves the entry through purchase, then download, then checksum,
 * with download progress arriving through HttpDownloader events.
 */
using quant.Models;
using quant.Utils;
using quant.Utils.ResourceManager;
using quant.ViewModels.common;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;
using quant.Extensions;
using quant.Views.common;
using System.Windows.Controls;
using AltoHttp;
using Newtonsoft.Json.Linq;
using quant.Properties;

namespace quant.ViewModels.AI
{
    /// <summary>
    /// Owns one list pane and one detail pane and keeps the detail pane in step with the list
    /// selection.
    /// </summary>
    class AIEnvironmentViewModel : StateViewModelBase, IRefreshable
    {
        /// <summary>
        /// List pane: loads the data sources and reports every selection change to subscribers.
        /// </summary>
        public class ListViewModel : StateViewModelBase, IRefreshable
        {
            //子组件列表
            private List<ListItemViewModel> itemModelList = null;
            /// <summary>
            /// Replaced as a whole on each refresh, so bindings get one change notification rather
            /// than per-row updates.
            /// </summary>
            public List<ListItemViewModel> ItemModelList
            {
                get { return itemModelList; }
                set
                {
                    itemModelList = value;
                    NotifyPropertyChanged("ItemModelList");
                }
            }

            //当前选中行
            private int selectedIndex = -1;
            /// <summary>
            /// -1 means no selection. Setting it first notifies bindings, then raises
            /// SelectedItemChanged with the row at that index, or null for -1. The index is used
            /// directly on itemModelList, so it must lie within the current list.
            /// </summary>
            public int SelectedIndex
            {
                get { return selectedIndex; }
                set
                {
                    selectedIndex = value;
                    NotifyPropertyChanged("SelectedIndex");

                    //推送前通知各子组件修改最新数据
                    if (SelectedItemChanged != null)
                    {
                        SelectedItemChanged.Invoke(this, selectedIndex == -1 ? null : itemModelList[selectedIndex]);
                    }
                }
            }

            //选中行变化事件
            public delegate void SelectedItemChangedHandler(object sender, ListItemViewModel selectedItem);
            /// <summary>
            /// Raised on every SelectedIndex assignment, even when the value is unchanged.
            /// </summary>
            public event SelectedItemChangedHandler SelectedItemChanged;

            public ListViewModel() : base() { }

            //刷新列表
            public void RefreshById(string id = null, bool isForced = false)
            {
                // The loading state is set before the request; the success or failure callback
                // later moves it to IsSuccessful or IsFailed.
                IsLoading = true;
                // The response must carry a 'list' array whose entries have 'key' and 'name'. Each
                // entry becomes a row with the 'Database' icon and the key as its Id, which is
                // later passed to the detail pane.
                ResourceManager.PromiseRequestWithCache("data", "getAvailableDataList").Then((data) =>
                {
                    // Any shape mismatch, such as a missing 'list', a non-array value or an entry
                    // without 'key' or 'name', throws inside the callback and ends in the failed
                    // state instead of propagating.
                    try
                    {
                        var lists = new List<ListItemViewModel>();
                        foreach (JToken item in (JArray)data["list"])
                        {
                            lists.Add(new ListItemViewModel(item["key"].ToString(), "Database", item["name"].ToString()));
                        }
                        // The list is published only after every entry has parsed, so a bad entry
                        // leaves the previous list in place.
                        ItemModelList = lists;
                        IsSuccessful = true;
                    }
                    catch 
                    {
                        IsFailed = true;
                    }
                }, (error) =>
                {
                    // Request errors end in the same failed state as parse errors; the existing
                    // rows stay bound.
                    IsFailed = true;
                }, null);
            }

            /// <summary>
            /// Builds a new RelayCommand on each read; running it reloads the list.
            /// </summary>
            public ICommand RefreshCmd
            {
                get
                {
                    return new RelayCommand(() =>
                    {
                        RefreshById();
                    });
                }
            }
        }
        public class ListItemViewModel : ViewModelBase
        {
            private string id;
            private string icon;
            private string title;

            public string Id
            {
                get { return id; }
                set
                {
                    id = value;
                    NotifyPropertyChanged("Id");
                }
            }
            public string Icon
            {
                get { return icon; }
                set
                {
                    icon = value;
                    NotifyPropertyChanged("Icon");
                }
            }
            public string Title
            {
                get { return title; }
                set
                {
                    title = value;
                    NotifyPropertyChanged("Title");
                }
            }

            public ListItemViewModel() : base() { }
            /// <summary>
            /// Assigns the fields directly, so no change notifications fire during construction.
            /// </summary>
            public ListItemViewModel(string id, string icon, string title) : base()
            {
                this.id = id;
                this.icon = icon;
                this.title = title;
            }
        }

        /// <summary>
        /// Detail pane: shows the downloadable entries for one list key, grouped as a list of
        /// lists.
        /// </summary>
        public class DetailViewModel : StateViewModelBase, IRefreshable
        {
            //当前详情元素
            private string id;
            /// <summary>
            /// One inner list per group returned by the model, holding one row per StockData in
            /// that group.
            /// </summary>
            private List<List<DetailItemViewModel>> itemViewModelLists = null;
            public List<List<DetailItemViewModel>> ItemViewModelLists
            {
                get { return itemViewModelLists; }
                set
                {
                    itemViewModelLists = value;
                    NotifyPropertyChanged("ItemViewModelLists");
                }
            }

            /// <summary>
            /// Starts with an empty id, so RefreshCmd before any selection takes the idle branch of
            /// RefreshById.
            /// </summary>
            public DetailViewModel() : base() 
            {
                id = "";
            }

            public void RefreshById(string id = null, bool isForced = false)
            {
                // Stored before the check, including null or empty values, so RefreshCmd later
                // repeats whatever was last requested.
                this.id = id;
                // A null or empty id, from no selection or from the outer refresh, sets the idle
                // state without a request. The previous ItemViewModelLists stay assigned.
                if (string.IsNullOrEmpty(id))
                {
                    IsIdle = true;
                    return;
                }

                IsLoading = true;
                // The whole nested structure is built before it is assigned, so bindings get a
                // single notification per successful load.
                DownloadModel.GetAvailableStockDataListsByKey(id).Then((stockLists) =>
                {
                    var viewModels1 = new List<List<DetailItemViewModel>>();
                    foreach (List<StockData> stockList in stockLists)
                    {
                        var viewModels2 = new List<DetailItemViewModel>();
                        foreach (StockData stockData in stockList)
                        {
                            viewModels2.Add(new DetailItemViewModel(stockData));
                        }
                        viewModels1.Add(viewModels2);
                    }
                    ItemViewModelLists = viewModels1;
                    IsSuccessful = true;
                }, (error) =>
                {
                    IsFailed = true;
                }, null);
            }

            public ICommand RefreshCmd
            {
                get
                {
                    return new RelayCommand(() =>
                    {
                        // Reuses the stored id, so the refresh targets the key currently shown.
                        RefreshById(id);
                    });
                }
            }
        }

        /// <summary>
        /// One downloadable entry. Its display properties are computed from downloadedData on each
        /// read, so any change to that data needs an explicit property notification.
        /// </summary>
        public class DetailItemViewModel : ViewModelBase
        {
            private DownloadableData downloadedData;
            private bool isDownloading;
            private double downloadPercent;
            /// <summary>
            /// Non-null only while a download's events are attached; ClearDownloadListener sets it
            /// back to null.
            /// </summary>
            private HttpDownloader downloader = null;

            public string Type
            {
                get { return downloadedData.Type; }
            }
            public string Key
            {
                get { return downloadedData.Key; }
            }
            /// <summary>
            /// Depends only on IsDownloaded, so 'Icon' must be raised when that flag changes, as
            /// the completed handler does.
            /// </summary>
            public string Icon
            {
                get
                {
                    if (!downloadedData.IsDownloaded)
                        return "CloudDownload";
                    else
                        return "Cloud";
                }
            }
            public string Title
            {
                get { return downloadedData.Name; }
            }
            /// <summary>
            /// The coin price takes precedence. A non-zero QCoin is shown with the coin suffix;
            /// otherwise non-zero Points are shown with the points suffix; otherwise the free label
            /// is used. For example, QCoin 0 and Points 50 gives 50 followed by the points suffix.
            /// </summary>
            public string Price
            {
                get
                {
                    if (downloadedData.QCoin == 0)
                    {
                        if (downloadedData.Points == 0)
                            return "免费";
                        return downloadedData.Points + "量豆";
                    }
                    return downloadedData.QCoin + "金币";
                }
            }
            public bool IsDownloading 
            {
                get { return isDownloading; }
                set
                {
                    isDownloading = value;
                    NotifyPropertyChanged("IsDownloading");
                }
            }
            /// <summary>
            /// Raised by the progress handler only in steps above 2.5 points, and reset to 0 when
            /// the listeners are cleared.
            /// </summary>
            public double DownloadPercent
            {
                get { return downloadPercent; }
                set
                {
                    downloadPercent = value;
                    NotifyPropertyChanged("DownloadPercent");
                }
            }
            /// <summary>
            /// Grey status text. Downloaded wins over purchased; otherwise it shows the size
            /// formatted by NumberHelper.
            /// </summary>
            public ColoredText SubTitle1
            {
                get
                {
                    var sub1 = new ColoredText(null, "#cccccc", null);
                    if (downloadedData.IsDownloaded)
                    {
                        sub1.Text = "已下载";
                    }
                    else if (downloadedData.IsPurchased) 
                    {
                        sub1.Text = "已购买";
                    }
                    else
                    {
                        sub1.Text = NumberHelper.GetEnglishNumberString(downloadedData.Size);
                    }
                    return sub1;
                }
            }
            /// <summary>
            /// Action label that matches the step ClickCmd takes next: checksum when downloaded,
            /// download when purchased, and otherwise the price in red.
            /// </summary>
            public ColoredText SubTitle2
            {
                get
                {
                    var sub2 = new ColoredText();
                    if (downloadedData.IsDownloaded)
                    {
                        sub2.Text = "校验";
                        sub2.Color = "#19d8ad";
                    }    
                    else if (downloadedData.IsPurchased)
                    {
                        sub2.Text = "下载";
                        sub2.Color = "#199ed8";
                    }   
                    else
                    {
                        sub2.Text = Price;
                        sub2.Color = "#ff0000";
                    }
                    return sub2;
                }
            }

            /// <summary>
            /// Keeps the reference, so changes made by Purchase or the download handlers show up
            /// once the matching property is raised.
            /// </summary>
            public DetailItemViewModel(DownloadableData downloadableData)
            {
                this.downloadedData = downloadableData;
            }

            public ICommand ClickCmd
            {
                get
                {
                    return new RelayCommand(() =>
                    {
                        // The branch order mirrors SubTitle2: unpurchased entries are confirmed
                        // and bought, purchased but not downloaded ones start a download, and
                        // downloaded ones are checksummed.
                        if (downloadedData.IsPurchased == false)
                        {
                            if (MessageBox.Show($"您确定购买此数据？\n价格：{Price}", "数据购买", MessageBoxButton.YesNo, MessageBoxImage.Question) 
                                == MessageBoxResult.Yes)
                            {
                                MainViewModel.PromptVM.ShowLoading("购买中", int.MaxValue);
                                downloadedData.Purchase().Then((data) =>
                                {
                                    // Only the subtitles are raised; Icon depends on IsDownloaded,
                                    // which a purchase does not change.
                                    NotifyPropertyChanged("SubTitle1");
                                    NotifyPropertyChanged("SubTitle2");
                                    MainViewModel.PromptVM.ShowSuccess("", 1000);
                                }, (error) =>
                                {
                                    MessageBox.Show(error, "购买失败", MessageBoxButton.OK, MessageBoxImage.Error);
                                }, null);
                            }
                        }
                        else
                        {
                            if (downloadedData.IsDownloaded == false)
                            {
                                //开始下载
                                IsDownloading = true;
                                // IsDownloading is set before the request so the row shows
                                // progress at once. Download resolves with the HttpDownloader
                                // whose events drive the handlers below.
                                downloadedData.Download().Then((downloader) =>
                                {
                                    // Detaches any earlier downloader before attaching the new
                                    // one, so one row never listens to two downloaders.
                                    ClearDownloadListener();
                                    downloader.DownloadProgressChanged += Downloader_DownloadProgressChanged;
                                    downloader.DownloadErrorOccured += Downloader_DownloadErrorOccured;
                                    downloader.DownloadCompleted += Downloader_DownloadCompleted;
                                    downloader.DownloadCancelled += Downloader_DownloadCancelled;
                                    // Stored after subscribing; the progress handler and
                                    // CancelDownloadCmd both read this field.
                                    this.downloader = downloader;
                                }, (error) =>
                                {
                                    MessageBox.Show(error, "下载失败", MessageBoxButton.OK, MessageBoxImage.Error);
                                    // The flag is cleared here because no downloader was stored
                                    // for ClearDownloadListener to reset.
                                    IsDownloading = false;
                                }, null);
                            }
                            else
                            {
                                //启动校验
                                MainViewModel.PromptVM.ShowLoading("校验中", int.MaxValue);
                                // The checksum result is handled through ExecInMainThread, so the
                                // prompts and property notifications run on the UI thread.
                                downloadedData.CheckSumAsync((isIntegrate) =>
                                {
                                    Utils.Utils.ExecInMainThread(() =>
                                    {
                                        if (isIntegrate)
                                        {
                                            MainViewModel.PromptVM.ShowSuccess("", 1000);
                                        }
                                        else
                                        {
                                            MainViewModel.PromptVM.ShowFail("", 1000);
                                            //清除已下载的的内容
                                            downloadedData.ClearDownloadFiles();
                                            NotifyPropertyChanged("SubTitle1");
                                            NotifyPropertyChanged("SubTitle2");
                                        }
                                    });
                                });
                            }
                        }
                    });
                }
            }

            private void Downloader_DownloadProgressChanged(object sender, EventArgs e)
            {
                // Reads progress from the stored downloader rather than from sender. Only a rise
                // of more than 2.5 points over the last published value updates the binding: from
                // 10, a value of 12 is skipped and 12.6 is published.
                double percent = downloader.ProgressInPercent;
                if (percent - downloadPercent > 2.5)
                {
                    DownloadPercent = percent;
                }
            }

            private void Downloader_DownloadErrorOccured(object sender, DownloadErrorOccuredEventArgs e)
            {
                // Errors and cancels only detach and reset progress. IsDownloaded stays false, so
                // the next click starts a new download.
                ClearDownloadListener();
            }
            
            private void Downloader_DownloadCancelled(object sender, EventArgs e)
            {
                ClearDownloadListener();
            }
            private void Downloader_DownloadCompleted(object sender, EventArgs e)
            {
                // Marks the entry downloaded and raises every property derived from that flag
                // before detaching.
                downloadedData.IsDownloaded = true;
                NotifyPropertyChanged("SubTitle1");
                NotifyPropertyChanged("SubTitle2");
                NotifyPropertyChanged("Icon");
                ClearDownloadListener();
            }

            /// <summary>
            /// Because of the null check, a second call does nothing. IsDownloading and
            /// DownloadPercent are reset only when a downloader was attached.
            /// </summary>
            private void ClearDownloadListener()
            {
                if (downloader != null)
                {
                    downloader.DownloadProgressChanged -= Downloader_DownloadProgressChanged;
                    downloader.DownloadErrorOccured -= Downloader_DownloadErrorOccured;
                    downloader.DownloadCancelled -= Downloader_DownloadCancelled;
                    downloader.DownloadCompleted -= Downloader_DownloadCompleted;
                    downloader = null;
                    IsDownloading = false;
                    DownloadPercent = 0;
                }
            }

            /// <summary>
            /// Only asks the downloader to cancel; detaching and the state reset happen in the
            /// event handlers.
            /// </summary>
            public ICommand CancelDownloadCmd
            {
                get 
                {
                    return new RelayCommand(() =>
                    {
                        if (downloader != null)
                        {
                            downloader.Cancel();
                        }
                    });
                }
            }
        }

        //子组件类
        private ListViewModel masterVM;
        public ListViewModel MasterVM
        {
            get { return masterVM; }
            set
            {
                masterVM = value;
                NotifyPropertyChanged("MasterVM");
            }
        }

        private DetailViewModel detailVM;
        public DetailViewModel DetailVM
        {
            get { return detailVM; }
            set
            {
                detailVM = value;
                NotifyPropertyChanged("DetailVM");
            }
        }

        //构造函数
        public AIEnvironmentViewModel()
        {
            // The fields are set directly, so no change notifications fire here. The selection
            // hook is attached before the first refresh.
            masterVM = new ListViewModel();
            detailVM = new DetailViewModel();

            //绑定状态
            masterVM.SelectedItemChanged += (sender, selectedItem) =>
            {
                // A null row, from index -1, sends null, which puts the detail pane into its idle
                // state.
                detailVM.RefreshById(selectedItem == null ? null : selectedItem.Id);
            };
            
            RefreshById();
        }

        public void RefreshById(string id = null, bool isForced = false)
        {
            // Reloads the list and sends the detail pane to idle, because
            // DetailViewModel.RefreshById is called with no id. The list's SelectedIndex is left
            // as it is.
            masterVM.RefreshById();
            detailVM.RefreshById();
        }
    }
}
