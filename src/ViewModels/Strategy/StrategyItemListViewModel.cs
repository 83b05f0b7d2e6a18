/*
 * Backs a strategy list of one of three types: "market", "my_subscribed" or "my_published". The
 * type picks both the context menu actions and which StrategyModel call loads the list. Each full
 * load replaces ItemModelList with a new collection of StrategyItemViewModel. FetchMoreDataCmd
 * appends further market pages, using the stored copy of the last parameters with an incremented
 * page. Selection and the "打开策略" menu entry report a strategy id through OnStrategySelected. The
 * other context actions confirm with a message box, call StrategyModel, and broadcast refresh
 * messages with StrategyMainViewModel.Token instead of reloading this list themselves.
 */
using quant.Controls;
using quant.Models;
using quant.Utils;
using quant.ViewModels;
using quant.Views.Strategy;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace quant.ViewModels.Strategy
{
    internal class StrategyItemListViewModel : ViewModelBase
    {
        /// <summary>
        /// A null id means nothing is selected.
        /// </summary>
        public delegate void StrategySelected(string id = null, bool isForced = false);

        public event StrategySelected OnStrategySelected;
        public ObservableCollection<StrategyItemViewModel> ItemModelList { get { return itemModelList; } set { itemModelList = value; NotifyPropertyChanged("ItemModelList"); } }

        /// <summary>
        /// Stops a second page request starting while one is in flight. It is cleared on success or
        /// in OnError.
        /// </summary>
        private bool isLoadingMore = false;
        /// <summary>
        /// Starts true because the constructor always begins a load.
        /// </summary>
        private bool isLoading = true;
        public bool IsLoading { get { return isLoading; } set { isLoading = value; NotifyPropertyChanged("IsLoading"); NotifyPropertyChanged("IsNotLoading"); } }
        public bool IsNotLoading { get { return isLoading == false; } }
        private string type;
        private ObservableCollection<StrategyItemViewModel> itemModelList;
        private int selectedIndex = -1;
        /// <summary>
        /// Write-only. -1 reports a null id. Any other value indexes itemModelList and must be in
        /// range. isForced is left at its default of false.
        /// </summary>
        public int SelectedIndex { set {
                selectedIndex = value;
                OnStrategySelected?.Invoke(selectedIndex == -1 ? null : itemModelList[selectedIndex].Id);
            } }
        /// <summary>
        /// True for VipLevel 2 and above.
        /// </summary>
        public bool IsVip { get { return Models.User.GetInstance().VipLevel >= 2; } }

        private List<ItemsContextMenuData> contextItemList;
        public List<ItemsContextMenuData> ContextItemList { get { return contextItemList; } }

        /// <summary>
        /// Deep copy of the last parameters, so FetchMoreDataCmd can write "page" into it without
        /// changing the caller's token.
        /// </summary>
        private Newtonsoft.Json.Linq.JToken lastParams;
        private int page = 0;

        /// <summary>
        /// InitContextMenuByType throws for an unknown type before any load starts.
        /// </summary>
        public StrategyItemListViewModel(string type, Newtonsoft.Json.Linq.JToken paramsData = null)
        {
            this.type = type;
            itemModelList = new ObservableCollection<StrategyItemViewModel>();
            InitContextMenuByType(type);
            RefreshDataByType(type, paramsData);
        }

        /// <summary>
        /// Reloads without parameters. For "market" this sets lastParams to null, so
        /// FetchMoreDataCmd stays idle until Refresh(JToken) supplies parameters again.
        /// </summary>
        public void Refresh()
        {
            RefreshDataByType(type);
        }
        /// <summary>
        /// Loads data for the given type. The stored type, which the item view models and context
        /// menu use, stays unchanged.
        /// </summary>
        public void Refresh(string type)
        {
            RefreshDataByType(type);
        }
        public void Refresh(Newtonsoft.Json.Linq.JToken data)
        {
            // Resets the page, so the next fetch-more call requests page 1 (++page goes from 0 to
            // 1).
            page = 0;
            RefreshDataByType(type, data);
        }
        
        /// <summary>
        /// Adds the type-specific entries first and always appends "打开策略" last. For example,
        /// "my_published" ends up with four entries. Any other type throws.
        /// </summary>
        private void InitContextMenuByType(string type)
        {
            contextItemList = new List<ItemsContextMenuData>();

            switch (type)
            {
                case "market":
                    contextItemList.Add(new ItemsContextMenuData(null, "订阅策略", strategy => { SubscribeStrategy((StrategyItemViewModel)strategy); }));
                    break;
                case "my_subscribed":
                    contextItemList.Add(new ItemsContextMenuData(null, "取消订阅", strategy => { UnsubscribeStrategy((StrategyItemViewModel)strategy); }));
                    break;
                case "my_published":
                    contextItemList.Add(new ItemsContextMenuData(null, "发布设置", strategy => { OpenPublishSetting((StrategyItemViewModel)strategy); }));
                    contextItemList.Add(new ItemsContextMenuData(null, "取消发布", strategy => { DeleteStrategy((StrategyItemViewModel)strategy); }));
                    contextItemList.Add(new ItemsContextMenuData(null, "查看规则", strategy => { OpenStrategyRule((StrategyItemViewModel)strategy); }));
                    break;
                default:
                    throw new Exception("StrategyItemListViewModel 刷新数据失败，未定义类型" + type);
            }

            contextItemList.Add(new ItemsContextMenuData(null, "打开策略", strategy => { OpenStrategy((StrategyItemViewModel)strategy); }));
        }

        private void RefreshDataByType(string type, Newtonsoft.Json.Linq.JToken paramsData = null)
        {
            IsLoading = true;
            // Taken before the request is sent. Null parameters give a null lastParams.
            lastParams = paramsData?.DeepClone();

            switch (type)
            {
                case "market":
                    // Only "market" uses paramsData. The "my_" types ignore it, although
                    // lastParams is still stored.
                    StrategyModel.GetLeaderboardStrategies(paramsData, list =>
                    {
                        RefreshListByData(list);
                    }, errorMessage =>
                    {
                        OnError(errorMessage);
                    });
                    break;
                case "my_subscribed":
                    StrategyModel.GetMySubscribedStrategies(list =>
                    {
                        RefreshListByData(list);
                    }, errorMessage =>
                    {
                        OnError(errorMessage);
                    });
                    break;
                case "my_published":
                    StrategyModel.GetMyPublishedStrategies(list =>
                    {
                        RefreshListByData(list);
                    }, errorMessage =>
                    {
                        OnError(errorMessage);
                    });
                    break;
                default:
                    throw new Exception("StrategyItemListViewModel 刷新数据失败，未定义类型"+ type);
            }
        }
        private void RefreshListByData(List<PublishedStrategyItem> list)
        {
            // Builds a whole new collection and assigns it once, so bindings get a single
            // ItemModelList notification. Each item is built with the list's stored type.
            var newItemModelList = new ObservableCollection<StrategyItemViewModel>();

            foreach (var item in list)
            {
                newItemModelList.Add(new StrategyItemViewModel(item, type));
            }
            ItemModelList = newItemModelList;

            // IsLoading turns false 500 ms after the new list is assigned, through
            // TimerHelper.SetTimeout.
            TimerHelper.SetTimeout(() =>
            {
                IsLoading = false;
            }, 500);
        }
        /// <summary>
        /// Clears both loading flags, so further full loads or page fetches can run, and shows the
        /// failure message.
        /// </summary>
        private void OnError(string errorMessage)
        {
            IsLoading = false;
            isLoadingMore = false;
            MainViewModel.PromptVM.ShowFail(errorMessage);
        }

        private void OpenStrategy(StrategyItemViewModel strategyVM)
        {
            // Reports only the id, with isForced left false.
            OnStrategySelected(strategyVM.Id);
        }
        /// <summary>
        /// Same rule-window path as the header's GetAndShowRule, but uses the clicked item's id.
        /// </summary>
        private void OpenStrategyRule(StrategyItemViewModel strategyVM)
        {
            MainViewModel.PromptVM.ShowLoading("规则获取中", int.MaxValue);
            StrategyModel.GetRuleById(strategyVM.Id, data =>
            {
                var window = new StrategyCreateWindow();
                var vm = new StrategyCreateWindowModel(data);
                window.DataContext = vm;
                window.Show();

                MainViewModel.PromptVM.CloseToast();
            }, error =>
            {
                MainViewModel.PromptVM.ShowAlert("数据获取失败", error, new List<string>() { "知道了" });
            });
        }
        /// <summary>
        /// Price text rules: if points is 0, qcoin is shown; if qcoin is 0, points is shown; if
        /// both are non-zero, qcoin is shown. For example, qcoin=0 and points=15 gives "使用15量豆".
        /// The id and strategy type come from the item, not from a request.
        /// </summary>
        private void SubscribeStrategy(StrategyItemViewModel strategyVM)
        {
            var item = strategyVM.Strategy;
            var qcoin = item.Qcoin;
            var points = item.Points;
            string priceStr;
            if (qcoin == 0 && points == 0) { priceStr = "免费"; }
            else if (points == 0) { priceStr = "使用" + qcoin + "金币"; }
            else if (qcoin == 0) { priceStr = "使用" + points + "量豆"; }
            else { priceStr = "使用" + qcoin + "金币"; }

            if (MessageBox.Show("确定" + priceStr + "订阅策略“" + item.StrategyName + "”？", "订阅策略", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                MainViewModel.PromptVM.ShowLoading("购买中", int.MaxValue);
                StrategyModel.SubscribeStrategyById(item.Id, item.StrategyType).Then(data =>
                {
                    // This list is not reloaded here. The broadcast asks subscription lists to
                    // refresh.
                    SendDefaultNotificationMessageWithToken("refresh", "subscription", StrategyMainViewModel.Token);
                    MainViewModel.PromptVM.ShowSuccess();
                }, error =>
                {
                    MainViewModel.PromptVM.ShowAlert("购买失败", error, new List<string>() { "知道了" });
                });
            }
        }
        private void UnsubscribeStrategy(StrategyItemViewModel strategyVM)
        {
            if (MessageBox.Show("确定删除策略“" + strategyVM.Name + "”的订阅？此操作不可恢复。", "删除订阅", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                MainViewModel.PromptVM.ShowLoading("删除中", int.MaxValue);
                // The strategy type comes from the item's Strategy data.
                StrategyModel.UnsubscribeStrategyById(strategyVM.Id, strategyVM.Strategy.StrategyType).Then(data =>
                {
                    SendDefaultNotificationMessageWithToken("refresh", "subscription", StrategyMainViewModel.Token);
                    MainViewModel.PromptVM.CloseToast();
                }, error =>
                {
                    MainViewModel.PromptVM.ShowAlert("删除失败", error, new List<string>() { "知道了" });
                });
            }
        }
        private void DeleteStrategy(StrategyItemViewModel strategyVM)
        {
            if (MessageBox.Show("确定取消发布策略“" + strategyVM.Name + "”？此操作不可恢复。", "取消发布", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                MainViewModel.PromptVM.ShowLoading("删除中", int.MaxValue);
                // Unpublishes after confirmation and broadcasts a refresh of the published lists.
                StrategyModel.RemoveStrategyById(strategyVM.Id).Then(data =>
                {
                    SendDefaultNotificationMessageWithToken("refresh", "published", StrategyMainViewModel.Token);
                    MainViewModel.PromptVM.CloseToast();
                }, error =>
                {
                    MainViewModel.PromptVM.ShowAlert("删除失败", error, new List<string>() { "知道了" });
                });
            }
        }
        private void OpenPublishSetting(StrategyItemViewModel strategyVM)
        {
            var item = strategyVM.Strategy;
            // Unlike the header, this sends no request: the description and prices come straight
            // from the list item. The completion callback only broadcasts "current".
            StrategyPublishSettingDialogModel vm = new StrategyPublishSettingDialogModel(
                StrategyPublishSettingDialogModel.PublishType.UPDATE, MainViewModel.PromptVM,
                item.Id,
                item.StrategyName, item.Description,
                item.Qcoin, item.Points,
                item.Invisible,
                () => { SendDefaultNotificationMessageWithToken("refresh", "current", StrategyMainViewModel.Token); });
            new MvvmDialogs.DialogService().ShowDialog<StrategyPublishSettingDialog>(this, vm);
        }

        public ICommand FetchMoreDataCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Runs only for "market" lists that have parameters and no page fetch in
                    // flight. The page increases before the request, and a failure decreases it
                    // again, so a retry asks for the same page. Results are appended to the
                    // existing collection, and IsLoading is not touched.
                    if (type.Equals("market") && lastParams != null && !isLoadingMore)
                    {
                        isLoadingMore = true;
                        lastParams["page"] = ++page;

                        StrategyModel.GetLeaderboardStrategies(lastParams, list =>
                        {
                            foreach (var item in list)
                            {
                                itemModelList.Add(new StrategyItemViewModel(item, type));
                            }
                            isLoadingMore = false;
                        }, errorMessage =>
                        {
                            page--;
                            OnError(errorMessage);
                        }, false);
                    }
                });
            }
        }
    }
}
