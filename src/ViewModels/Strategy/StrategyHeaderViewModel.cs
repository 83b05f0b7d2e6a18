/*
 * Backs the header for a single strategy. It holds that strategy's JSON summary, which is either
 * passed to the constructor or fetched through StrategyModel.GetStrategyBacktestSummary, and its
 * display properties read from that JSON each time they are asked. NotifyAll works out the
 * subscription state, the popup menu entries and the title labels from the current JSON, then
 * raises change notifications for every bound property, so it must run each time dataJSON is
 * replaced. The commands subscribe, unsubscribe, unpublish or edit publish settings. After a
 * server-side change they ask the parent IRefreshable to reload this strategy id and broadcast a
 * "refresh" message with StrategyMainViewModel.Token.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using quant.ViewModels;
using quant.ViewModels.common;
using quant.Views.Strategy;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using JToken = Newtonsoft.Json.Linq.JToken;

namespace quant.ViewModels.Strategy
{
    internal class StrategyHeaderViewModel : StateViewModelBase, IRefreshable
    {
        /// <summary>
        /// Owner view model that is asked to reload this strategy id after a subscribe,
        /// unsubscribe, unpublish or publish-settings change succeeds.
        /// </summary>
        private IRefreshable parentVM;
        
        public bool IsPublished { get { return isPublished; } set { isPublished = value; NotifyPropertyChanged("IsPublished"); } }
        /// <summary>
        /// Reads false while no data is loaded or the key is missing, because GetDataByName falls
        /// back to default(bool).
        /// </summary>
        public bool IsInvisible { get { return GetDataByName<bool>("invisible"); } }
        public string NameTitle { get; set; }
        public string NicknameTitle { get; set; }
        public string PublishedTimeTitle { get; set; }

        public ImageSource Image
        {
            // GetImage gets the URL, a fallback asset path and a callback that assigns Image. The
            // setter ignores the value and only raises the notification, so the callback makes
            // bindings read this getter again.
            get { return ImageHelper.GetImage(GetDataByName<string>("headimgurl"), @"..\..\assets\images\avatar.jpg", imagePath => Image = imagePath); }
            set { NotifyPropertyChanged("Image"); }
        }
        public string Name { get { return GetDataByName<string>("name"); } }
        public string Nickname { get { return GetDataByName<string>("nickname"); } }
        public string PublishedTime
        {
            get
            {
                try
                {
                    // A published strategy shows its published_time as a long date, and an
                    // unpublished one shows today's date. Any exception from the conversion or
                    // formatting yields an empty string.
                    return isPublished ? DateTimeHelper.ConvertISOStringToDateTime(GetDataByName<string>("published_time")).ToLongDateString() : DateTime.Now.ToLongDateString();
                }
                catch
                {
                    return "";
                }
            }
        }
        public string Price
        {
            get
            {
                // An active subscription overrides the price text. Otherwise qcoin is checked
                // before points: qcoin=5 and points=10 gives "5金币", qcoin=0 and points=30 gives
                // "30量豆", and both at zero (also the case with no data) gives "免费".
                var qcoin = GetDataByName<int>("qcoin");
                var points = GetDataByName<int>("points");

                if (isSubscribed) { return "已订阅"; }

                if (qcoin == 0 && points == 0) { return "免费"; }
                else if (qcoin > 0) { return qcoin + "金币"; }
                else { return points + "量豆"; }
            }
        }
        public string ButtonIcon { get { return "Rss"; } }
        public string ButtonTitle { get { return Price; } }
        public string SubCount
        {
            get
            {
                // When subscribed, shows the expiry date as two-digit year, month and day followed
                // by the expiry label. Otherwise shows the subscriber count, which is 0 when
                // sub_count is absent.
                if (isSubscribed)
                {
                    return expiredTime.ToString("yy-MM-dd 过期");
                }
                return "订阅：" + GetDataByName<int>("sub_count");
            }
        }
        public bool IsSettingVisible
        {
            // True only when NotifyAll added at least one popup entry. The setter only raises the
            // notification.
            get { return popupList != null && popupList.Count > 0; }
            set { NotifyPropertyChanged("IsSettingVisible"); }
        }
        public bool IsPopupOpen
        {
            get { return isPopupOpen; }
            set { isPopupOpen = value; NotifyPropertyChanged("IsPopupOpen"); }
        }
        public List<PopupItemViewModel> PopupList { get { return popupList; } set { popupList = value; NotifyPropertyChanged("PopupList"); } }

        /// <summary>
        /// Set as soon as a request starts, so later RefreshById calls without ignoreLoaded do
        /// nothing, even if that request failed.
        /// </summary>
        private bool isLoaded = false;
        private bool isPopupOpen = false;
        private string strategyId;
        private JToken dataJSON = null;

        private bool isPublished = false;
        private bool isSubscribed = false;
        /// <summary>
        /// Meaningful only while isSubscribed is true, because NotifyAll does not clear it when the
        /// subscription lapses.
        /// </summary>
        private DateTime expiredTime;

        private List<PopupItemViewModel> popupList = null;

        /// <summary>
        /// Does not fetch by default. Passing isLoadingImmediately starts the summary request at
        /// once.
        /// </summary>
        public StrategyHeaderViewModel(IRefreshable parentVM, string strategyId, bool isLoadingImmediately = false)
        {
            this.parentVM = parentVM;
            this.strategyId = strategyId;

            if (isLoadingImmediately) { RefreshById(strategyId, false); }
        }
        /// <summary>
        /// Uses data that is already available, with no request. isLoaded stays false, so a later
        /// RefreshById call still fetches from the server.
        /// </summary>
        public StrategyHeaderViewModel(IRefreshable parentVM, string strategyId, JToken data)
        {
            this.parentVM = parentVM;
            this.strategyId = strategyId;

            dataJSON = data;
            NotifyAll();
            IsSuccessful = true;
        }

        /// <summary>
        /// Returns at once if data was loaded and ignoreLoaded is false. A null id keeps the
        /// current strategyId. An empty id sets IsWaiting and returns without marking anything
        /// loaded, so a later call with a real id still goes ahead.
        /// </summary>
        public void RefreshById(string id = null, bool ignoreLoaded = false)
        {
            if (isLoaded && !ignoreLoaded) { return; }
            if (id != null) { strategyId = id; }
            if (string.IsNullOrEmpty(strategyId)) { IsWaiting = true; return; }

            IsLoading = true;
            isLoaded = true;
            StrategyModel.GetStrategyBacktestSummary(strategyId).Then(data =>
            {
                dataJSON = data;
                NotifyAll();

                IsSuccessful = true;
            }, error => IsFailed = true);
        }
        /// <summary>
        /// Returns default(T) when no data is loaded, when the key is missing, or when the value
        /// cannot convert, because any exception from the indexer or ToObject is swallowed. That
        /// gives 0 for int, false for bool and null for string or JToken.
        /// </summary>
        private T GetDataByName<T>(string name)
        {
            if (dataJSON == null) { return default(T); }
            try
            {
                return dataJSON[name].ToObject<T>();
            }
            catch
            {
                return default(T);
            }
        }
        private void NotifyAll()
        {
            // A subscription counts as active only when the subscribe token is not JSON null and
            // its expired_at is later than the current time. An expired subscription leaves
            // isSubscribed false.
            var subscribe = GetDataByName<JToken>("subscribe");
            if (subscribe != null && !subscribe.Type.Equals(JTokenType.Null) && DateTimeHelper.ConvertISOStringToDateTime(subscribe["expired_at"].ToString()) > DateTime.Now)
            {
                isSubscribed = true;
                expiredTime = DateTimeHelper.ConvertISOStringToDateTime(subscribe["expired_at"].ToString());
            }
            else
            {
                isSubscribed = false;
            }
            
            // Rebuilt on every call. The owner entries are added only when the strategy's user_id
            // equals the current user's id.
            popupList = new List<PopupItemViewModel>();
            if (GetDataByName<int>("user_id") == Models.User.GetInstance().UserId)
            {
                popupList.Add(new PopupItemViewModel("publish_setting", "Cog", "发布设置"));
                popupList.Add(new PopupItemViewModel("delete_published", "Times", "取消发布"));
                popupList.Add(new PopupItemViewModel("check_rule", "Sitemap", "查看规则"));
            }
            // The delete entry depends only on a non-null subscribe token, not on expiry, so an
            // expired subscription can still be deleted.
            if (subscribe != null)
            {
                if (!subscribe.Type.Equals(JTokenType.Null))
                {
                    popupList.Add(new PopupItemViewModel("delete_subscribed", "TrashOutline", "删除订阅"));
                }
            }

            // Decides which title labels are used. The field is set directly, which is why
            // IsPublished is notified explicitly below.
            isPublished = JSONHelper.GetDataByName<bool>(dataJSON, "published", JTokenType.None);
            if (!isPublished)
            {
                NameTitle = "策略名称：";
                NicknameTitle = "用户名：";
                PublishedTimeTitle = "回溯时间：";
            }
            else
            {
                NameTitle = "策略名称：";
                NicknameTitle = "发布者：";
                PublishedTimeTitle = "发布时间：";
            }
            
            // Every getter reads dataJSON or the fields set above, so every property is announced
            // again to refresh all bindings.
            NotifyPropertyChanged("NameTitle");
            NotifyPropertyChanged("NicknameTitle");
            NotifyPropertyChanged("PublishedTimeTitle");
            NotifyPropertyChanged("IsPublished");
            NotifyPropertyChanged("IsInvisible");
            NotifyPropertyChanged("Image");
            NotifyPropertyChanged("Name");
            NotifyPropertyChanged("Nickname");
            NotifyPropertyChanged("PublishedTime");
            NotifyPropertyChanged("Price");
            NotifyPropertyChanged("ButtonIcon");
            NotifyPropertyChanged("ButtonTitle");
            NotifyPropertyChanged("SubCount");
            NotifyPropertyChanged("IsPopupOpen");
            NotifyPropertyChanged("PopupList");
            NotifyPropertyChanged("IsSettingVisible");
        }
        /// <summary>
        /// Shows a loading prompt, then opens a StrategyCreateWindow bound to a
        /// StrategyCreateWindowModel built from the fetched rule data and closes the prompt. On
        /// failure an alert replaces the prompt.
        /// </summary>
        private void GetAndShowRule()
        {
            MainViewModel.PromptVM.ShowLoading("规则获取中", int.MaxValue);
            StrategyModel.GetRuleById(strategyId, data =>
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

        #region Command
        /// <summary>
        /// Passes ignoreLoaded=true so the isLoaded guard is bypassed and the summary is fetched
        /// again. Each command getter builds a new RelayCommand.
        /// </summary>
        public ICommand RefreshCmd { get { return new RelayCommand(() => { RefreshById(strategyId, true); }); } }
        public ICommand OpenPopupCmd { get { return new RelayCommand(() => { IsPopupOpen = !IsPopupOpen; }); } }
        public ICommand SelectPopupCmd
        {
            get
            {
                // The keys match the ones NotifyAll gives the popup entries. The popup closes
                // first, and unknown keys are ignored.
                return new RelayCommand<string>(key =>
                {
                    IsPopupOpen = false;

                    switch (key)
                    {
                        case "check_rule":
                            GetAndShowRule(); break;
                        case "delete_subscribed":
                            {
                                // Runs only after the user confirms. The request reads
                                // strategy_type directly from dataJSON, so it needs loaded data
                                // that contains that key.
                                if (MessageBox.Show("确定删除此策略的订阅？此操作不可恢复。", "删除订阅", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                                {
                                    MainViewModel.PromptVM.ShowLoading("删除中", int.MaxValue);
                                    StrategyModel.UnsubscribeStrategyById(strategyId, dataJSON["strategy_type"].ToString()).Then(data =>
                                    {
                                        // On success the parent reloads this id, subscription
                                        // lists are told to refresh, and the loading prompt
                                        // closes.
                                        parentVM.RefreshById(strategyId, false);
                                        SendDefaultNotificationMessageWithToken("refresh", "subscription", StrategyMainViewModel.Token);
                                        MainViewModel.PromptVM.CloseToast();
                                    }, error =>
                                    {
                                        MainViewModel.PromptVM.ShowAlert("删除失败", error, new List<string>() { "知道了" });
                                    });
                                }
                            }
                            break;
                        case "delete_published":
                            {
                                if (MessageBox.Show("确定取消发布此策略？此操作不可恢复。", "取消发布", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                                {
                                    MainViewModel.PromptVM.ShowLoading("删除中", int.MaxValue);
                                    // Unpublishes after confirmation, then refreshes the parent
                                    // and broadcasts a refresh of the published lists.
                                    StrategyModel.RemoveStrategyById(strategyId).Then(data =>
                                    {
                                        parentVM.RefreshById(strategyId, false);
                                        SendDefaultNotificationMessageWithToken("refresh", "published", StrategyMainViewModel.Token);
                                        MainViewModel.PromptVM.CloseToast();
                                    }, error =>
                                    {
                                        MainViewModel.PromptVM.ShowAlert("删除失败", error, new List<string>() { "知道了" });
                                    });
                                }
                            }
                            break;
                        case "publish_setting":
                            {
                                MainViewModel.PromptVM.ShowLoading("加载中", int.MaxValue);
                                // The description comes from a fresh backtest report request.
                                // Name, prices and invisibility come from the header's current
                                // JSON. The dialog's completion callback broadcasts "current" and
                                // reloads the parent.
                                StrategyModel.GetStrategyBacktestReport(strategyId).Then(data =>
                                {
                                    MainViewModel.PromptVM.CloseToast();

                                    StrategyPublishSettingDialogModel vm = new StrategyPublishSettingDialogModel(
                                        StrategyPublishSettingDialogModel.PublishType.UPDATE, MainViewModel.PromptVM,
                                        strategyId,
                                        JSONHelper.GetDataByName<string>(dataJSON, "name"), JSONHelper.GetDataByName<string>(data, "description"),
                                        JSONHelper.GetDataByName<int>(dataJSON, "qcoin"), JSONHelper.GetDataByName<int>(dataJSON, "points"),
                                        JSONHelper.GetDataByName<bool>(dataJSON, "invisible"),
                                        () => { SendDefaultNotificationMessageWithToken("refresh", "current", StrategyMainViewModel.Token); parentVM.RefreshById(strategyId, false); });
                                    new MvvmDialogs.DialogService().ShowDialog<StrategyPublishSettingDialog>(this, vm);
                                },
                                error =>
                                {
                                    // Any failure fetching the report only shows the generic fail
                                    // prompt, and no dialog opens.
                                    MainViewModel.PromptVM.ShowFail();
                                });
                            }
                            break;
                        default:
                            break;
                    }
                });
            }
        }

        /// <summary>
        /// Does nothing when already subscribed. The confirmation text differs from Price when both
        /// prices are set: qcoin=5 and points=10 gives "使用5金币", and qcoin=0 and points=20 gives
        /// "使用20量豆".
        /// </summary>
        public ICommand SubscribeCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (isSubscribed) { return; }

                    var qcoin = GetDataByName<int>("qcoin");
                    var points = GetDataByName<int>("points");
                    string priceStr;
                    if (qcoin == 0 && points == 0) { priceStr = "免费"; }
                    else if (points == 0) { priceStr = "使用"+ qcoin + "金币"; }
                    else if (qcoin == 0) { priceStr = "使用" + points + "量豆"; }
                    else { priceStr = "使用" + qcoin + "金币"; }

                    if (MessageBox.Show("确定" + priceStr + "订阅此策略？", "订阅策略", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        MainViewModel.PromptVM.ShowLoading("购买中", int.MaxValue);
                        // Like unsubscribe, this needs strategy_type in the loaded JSON.
                        StrategyModel.SubscribeStrategyById(strategyId, dataJSON["strategy_type"].ToString()).Then(data =>
                        {
                            // On success the parent reloads, subscription lists are told to
                            // refresh, and a success prompt replaces the loading one.
                            parentVM.RefreshById(strategyId, false);

                            SendDefaultNotificationMessageWithToken("refresh", "subscription", StrategyMainViewModel.Token);
                            MainViewModel.PromptVM.ShowSuccess();
                        }, error =>
                        {
                            MainViewModel.PromptVM.ShowAlert("购买失败", error, new List<string>() { "知道了" });
                        });
                    }

                });
            }
        }
        /// <summary>
        /// Same path as the "check_rule" popup entry.
        /// </summary>
        public ICommand OpenRuleWindowCmd { get { return new RelayCommand(GetAndShowRule); } }
        #endregion
    }
}
