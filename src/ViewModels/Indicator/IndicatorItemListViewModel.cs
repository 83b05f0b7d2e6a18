/*
 * Loads and shows one list of indicators, chosen by a type string: my_subscribed, my_published or
 * market. The constructor first builds the context menu for the type, then starts loading.
 * RefreshDataByType fetches through IndicatorModel, and RefreshListByData swaps in a new item
 * collection. For market lists, FetchMoreDataCmd pages further results into the same collection
 * using a stored copy of the query parameters. Menu actions confirm with the user, call
 * IndicatorModel and broadcast a refresh with IndicatorMainViewModel.Token; selecting an item
 * raises OnIndicatorSelected with its id.
 */
using quant.Controls;
using quant.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using quant.Views.Indicator;
using quant.Utils;

namespace quant.ViewModels.Indicator
{
    class IndicatorItemListViewModel : common.IndicatorListViewModel
    {
        /// <summary>
        /// Handlers receive the selected item's id, or null when the selection is cleared.
        /// </summary>
        public delegate void IndicatorSelected(string id);
        public event IndicatorSelected OnIndicatorSelected;

        /// <summary>
        /// Starts true because the constructor begins a load at once.
        /// </summary>
        private bool isLoading = true;
        private bool isLoadingMore = false;
        /// <summary>
        /// -1 means that nothing is selected.
        /// </summary>
        private int selectedIndex = -1;
        private string type;
        private ObservableCollection<IndicatorItemViewModel> itemModelList;
        private List<ItemsContextMenuData> contextItemList;
        /// <summary>
        /// A deep copy of the last query parameters. FetchMoreDataCmd writes the page number into
        /// this copy, so the caller's object is left as it was; null turns paging off.
        /// </summary>
        private JToken lastParams;
        /// <summary>
        /// The last market page requested by FetchMoreDataCmd; only Refresh(JToken) resets it to 0.
        /// </summary>
        private int page = 0;

        public ObservableCollection<IndicatorItemViewModel> ItemModelList
        {
            get { return itemModelList; }
            set { itemModelList = value; NotifyPropertyChanged("ItemModelList"); }
        }

        public bool IsLoading
        {
            get { return isLoading; }
            // Raises both names so that bindings to IsNotLoading update as well.
            set { isLoading = value; NotifyPropertyChanged("IsLoading"); NotifyPropertyChanged("IsNotLoading"); }
        }

        public bool IsNotLoading
        {
            get { return !isLoading; }
        }

        public int SelectedIndex
        {
            // Write-only. It passes the Id of the item at the new index to OnIndicatorSelected, or
            // null for -1; any other index must lie within ItemModelList.
            set
            {
                selectedIndex = value;
                OnIndicatorSelected?.Invoke(selectedIndex == -1 ? null : itemModelList[selectedIndex].Id);
            }
        }

        public List<ItemsContextMenuData> ContextItemList
        {
            get { return contextItemList; }
        }

        /// <summary>
        /// The type must be one of the three names; otherwise InitContextMenuByType throws before
        /// any data is requested.
        /// </summary>
        public IndicatorItemListViewModel(string type, JToken paramsJSON = null)
        {
            this.type = type;
            itemModelList = new ObservableCollection<IndicatorItemViewModel>();
            // 刷新数据
            InitContextMenuByType(type);
            RefreshDataByType(type, paramsJSON);
        }

        /// <summary>
        /// Reloads with the stored type and no parameters, so lastParams becomes null. A market
        /// list then loads without a query, and FetchMoreDataCmd does nothing until Refresh(JToken)
        /// is called.
        /// </summary>
        public override void Refresh()
        {
            RefreshDataByType(type);
        }

        /// <summary>
        /// Loads data of the given type but leaves the stored type and context menu as they were;
        /// lastParams also becomes null.
        /// </summary>
        public override void Refresh(string type)
        {
            RefreshDataByType(type);
        }

        /// <summary>
        /// Starts a new query: the page counter goes back to 0 and the parameters are stored for
        /// later paging.
        /// </summary>
        public override void Refresh(JToken data) {
            page = 0;
            RefreshDataByType(type, data);
        }

        /// <summary>
        /// Builds the menu entries for the type: my_subscribed gets a hide-while-writing toggle,
        /// my_published gets unpublish and rule viewing, and market gets purchase.
        /// </summary>
        private void InitContextMenuByType(string type)
        {
            contextItemList = new List<ItemsContextMenuData>();
            switch (type)
            {
                case "my_subscribed": // 已购买
                    // The second callback sets the entry's icon for the item it is shown on: Check
                    // when Enabled is false, and no icon when Enabled is true or null. Its checks
                    // skip assignments that would not change the icon.
                    contextItemList.Add(new ItemsContextMenuData(null, "编写策略时隐藏", strategy => DisableIndicator((IndicatorItemViewModel)strategy), (itemVM, strategyVM) =>
                    {
                        var vm = strategyVM as IndicatorItemViewModel;
                        if (vm == null) return;
                        if (vm.Indicator.Enabled == false && !"Check".Equals(itemVM.Icon)) itemVM.Icon = "Check";
                        else if (vm.Indicator.Enabled != false && itemVM.Icon != null) itemVM.Icon = null;
                    }));
                    break;
                case "my_published": // 已发布
                    contextItemList.Add(new ItemsContextMenuData(null, "取消发布", strategy => DeleteIndicator((IndicatorItemViewModel)strategy)));
                    contextItemList.Add(new ItemsContextMenuData(null, "查看规则", strategy => OpenIndicatorRule((IndicatorItemViewModel)strategy)));
                    break;
                case "market":// 超市
                    contextItemList.Add(new ItemsContextMenuData(null, "购买指标", strategy => SubscribeIndicator((IndicatorItemViewModel)strategy)));
                    break;
                default:
                    throw new Exception("StrategyItemListViewModel 刷新数据失败，未定义类型" + type);
            }
            // Appended after the switch for every type, so it is always the last menu entry.
            contextItemList.Add(new ItemsContextMenuData(null, "打开指标", strategy => OpenIndicator((IndicatorItemViewModel)strategy)));
        }




        private void RefreshDataByType(string type, JToken paramsJSON = null)
        {
            IsLoading = true;
            // Copying here keeps later edits of the caller's token out of paging; passing null
            // clears the stored parameters.
            lastParams = paramsJSON?.DeepClone();
            switch (type)
            {
                case "my_subscribed": // 已购买
                    // Both subscribed lists are requested together, and Then runs with both
                    // results; errors go to OnError. Theme indicators come first, so 2 theme items
                    // and 3 regular ones give 5 rows with the 2 theme items on top.
                    Promise<List<PublishedIndicatorItem>, string>.All(new List<Promise<List<PublishedIndicatorItem>, string>>
                    {
                        new Promise<List<PublishedIndicatorItem>, string>((resolve, reject) => IndicatorModel.GetMySubscribedThemeIndicators(resolve, reject, false)),
                        new Promise<List<PublishedIndicatorItem>, string>((resolve, reject) => IndicatorModel.GetMySubscribedIndicators(resolve, reject, false))
                    }).Then(data =>
                    {
                        RefreshListByData(data[0].Concat(data[1]).ToList());
                    }, error =>
                    {
                        OnError(error);
                    });
                    break;
                case "my_published": // 已发布
                    IndicatorModel.GetMyPublishedIndicators(data => RefreshListByData(data), errorMessage => OnError(errorMessage));
                    break;
                case "market":// 超市
                    IndicatorModel.GetMarketIndicators(lastParams, data => RefreshListByData(data), errorMessage => OnError(errorMessage));
                    break;
                default:
                    throw new Exception("IndicatorItemListViewModel 刷新数据失败，未定义类型" + type);
            }

        }

        /// <summary>
        /// Builds a complete new collection and assigns it through ItemModelList, so the bound list
        /// is replaced with a single notification. IsLoading is cleared 500 later rather than at
        /// once.
        /// </summary>
        private void RefreshListByData(List<PublishedIndicatorItem> list)
        {
            ObservableCollection<IndicatorItemViewModel> newItemModelList = new ObservableCollection<IndicatorItemViewModel>();
            foreach (var indicator in list)
            {
                newItemModelList.Add(new IndicatorItemViewModel(indicator));
            }
            ItemModelList = newItemModelList;
            TimerHelper.SetTimeout(() =>
            {
                IsLoading = false;
            }, 500, false);
        }

        /// <summary>
        /// Clears both flags so that the loading state ends and a later FetchMoreDataCmd can run
        /// again.
        /// </summary>
        private void OnError(string errorMessage)
        {
            IsLoading = false;
            isLoadingMore = false;
            MainViewModel.PromptVM.ShowFail(errorMessage);
        }

        /// <summary>
        /// An already purchased item gets a message box and no request. Otherwise the currency rule
        /// matches the header's: coins unless only the coin price is zero, and key QCOIN for free
        /// when both prices are zero.
        /// </summary>
        private void SubscribeIndicator(IndicatorItemViewModel indicatorVM)
        {
            PublishedIndicatorItem indicator = indicatorVM.Indicator;
            if (indicator.IsPurchased)
            {
                MessageBox.Show("你已经购买过指标“" + indicator.IndicatorName + "”，无需再次购买。", "购买失败");
                return;
            }
            string key;
            string text;
            if(indicator.QCoin == 0 && indicator.Points == 0)
            {
                key = "QCOIN";
                text = "免费";
            } else if(indicator.Points == 0)
            {
                key = "QCOIN";
                text = "使用" + indicator.QCoin + "金币";
            } else if (indicator.QCoin == 0)
            {
                key = "POINTS";
                text = "使用" + indicator.Points + "量豆";
            }
            else
            {
                key = "QCOIN";
                text = "使用" + indicator.QCoin + "金币";
            }

            if (MessageBox.Show("确定" + text + "购买指标公式“" + indicator.IndicatorName + "”？", "购买指标", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                MainViewModel.PromptVM.ShowLoading("购买中", int.MaxValue);
                // Int32.Parse throws a FormatException if the item's Id is not a number.
                IndicatorModel.PurchaseIndicatorById(Int32.Parse(indicator.Id), key, () =>
                {
                    SendDefaultNotificationMessageWithToken("refresh", "current", IndicatorMainViewModel.Token);
                    MainViewModel.PromptVM.ShowSuccess("", 1000);
                }, error =>
                {
                    MainViewModel.PromptVM.ShowAlert("购买失败", error, new List<string>() { "知道了" }, null);
                });
            }
        }

        /// <summary>
        /// Toggles hiding while writing strategies. The new value is the negation of Enabled, with
        /// null counted as true, so null or true becomes false and false becomes true. The item
        /// view model changes only after the request succeeds, so the menu icon follows the stored
        /// state.
        /// </summary>
        private void DisableIndicator(IndicatorItemViewModel indicatorVM) {
            var isEnabled = !(indicatorVM.Indicator.Enabled ?? true);
            MainViewModel.PromptVM.ShowLoading("提交中", int.MaxValue);
            IndicatorModel.EnableIndicator(indicatorVM.Id, isEnabled, () => {
                indicatorVM.IsEnabled = isEnabled;
                MainViewModel.PromptVM.ShowSuccess("", 1000);
            }, error =>
            {
                MainViewModel.PromptVM.ShowAlert("修改失败", error, new List<string>() { "知道了" }, null);
            });
        }

        private void OpenIndicatorSetting(IndicatorItemViewModel indicatorVM) {

        }

        /// <summary>
        /// Used by the unpublish entry. It parses the id string and, after a successful removal,
        /// refreshes the current tab.
        /// </summary>
        private void DeleteIndicator(IndicatorItemViewModel indicatorVM)
        {
            if (MessageBox.Show("确定删除指标公式“" + indicatorVM.IndicatorName + "”？此操作不可恢复。", "删除指标", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                MainViewModel.PromptVM.ShowLoading("删除中", int.MaxValue);
                IndicatorModel.RemoveIndicatorById(Int32.Parse(indicatorVM.Id), () =>
                {
                    SendDefaultNotificationMessageWithToken("refresh", "current", IndicatorMainViewModel.Token);
                    MainViewModel.PromptVM.ShowSuccess("", 1000);
                }, error =>
                {
                    MainViewModel.PromptVM.ShowAlert("删除失败", error, new List<string>() { "知道了" }, null);
                });
            }
        }

        /// <summary>
        /// Fetches the saved indicator by its string id and opens it in the rule window, leaving
        /// the fetched IndicatorID unchanged.
        /// </summary>
        private void OpenIndicatorRule(IndicatorItemViewModel indicatorVM) {
            MainViewModel.PromptVM.ShowLoading("数据获取中", int.MaxValue);
            IndicatorModel.GetSavedIndicatorById(indicatorVM.Id, (IndicatorData indicator) =>
            {
                OpenRuleWindow(indicator);
                MainViewModel.PromptVM.ShowSuccess("", 1000);
            }, error =>
            {
                MainViewModel.PromptVM.ShowAlert("数据获取失败", error, new List<string>() { "知道了" }, null);
            });
        }

        /// <summary>
        /// Unlike the SelectedIndex setter, this invokes the event without a null check, so a
        /// handler must be attached before the entry is used.
        /// </summary>
        private void OpenIndicator(IndicatorItemViewModel indicatorVM){
            OnIndicatorSelected.Invoke(indicatorVM.Id);
        }

        /// <summary>
        /// Opens a non-modal IndicatorCreateWindow for the given data; each call opens a new
        /// window.
        /// </summary>
        private void OpenRuleWindow(IndicatorData indicator)
        {
            IndicatorCreateWindow window = new IndicatorCreateWindow();
            IndicatorCreateWindowModel windowVM = new IndicatorCreateWindowModel(indicator);
            window.DataContext = windowVM;
            window.Show();
        }

        public ICommand FetchMoreDataCmd
        {
            get
            {
                return new RelayCommand(() => {
                    // Paging applies only to market lists that have stored parameters, and
                    // isLoadingMore blocks a second request while one is pending.
                    if (type.Equals("market") && lastParams != null && !isLoadingMore) {
                        isLoadingMore = true;
                        // The counter is raised before the request and written into the copied
                        // parameters, so the first call after a fresh query asks for page 1. On
                        // failure, page is decremented, and the next call asks for the same page
                        // again.
                        lastParams["page"] = ++page;
                        // Results are appended to the existing collection one item at a time
                        // instead of replacing it.
                        IndicatorModel.GetMarketIndicators(lastParams, list =>
                        {
                            foreach (var indicator in list)
                            {
                                itemModelList.Add(new IndicatorItemViewModel(indicator));
                            }
                            isLoadingMore = false;
                        }, errorMessage => { page--; OnError(errorMessage); });
                    }
                });
            }
        }
    }
}
