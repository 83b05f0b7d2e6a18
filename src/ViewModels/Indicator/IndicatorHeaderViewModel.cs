/*
 * Backs the header shown for one indicator. Read-only properties derive its avatar, version, price
 * label and button text from the wrapped IndicatorData, comparing the indicator's owner with the
 * current user from User.GetInstance(). The constructor builds a popup menu only for the owner,
 * and SelectPopupCmd maps each popup key to rule viewing, publishing or deletion. SubscribeCmd
 * follows the same owner and state checks as Price, so the button's action matches its label. Each
 * remote action shows a loading prompt and calls IndicatorModel; on success it sends a refresh
 * message with IndicatorMainViewModel.Token so the indicator lists reload.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using MvvmDialogs;
using System.Windows.Input;
using System.Windows.Media;
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Views.Indicator;
using quant.Utils;
using System.Windows;

namespace quant.ViewModels.Indicator
{
    class IndicatorHeaderViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Never null after construction, because a null argument is replaced with an empty
        /// IndicatorData.
        /// </summary>
        private IndicatorData indicator;
        private bool isPopupOpen;
        /// <summary>
        /// Stays null for indicators owned by another user, because the constructor builds it only
        /// for the owner.
        /// </summary>
        private List<IndicatorHeaderPopupItemViewMode> popupList;

        public ImageSource Image
        {
            // The setter ignores its value and only raises "Image". When ImageHelper invokes the
            // callback below, the assignment raises "Image" again, and the binding calls this
            // getter once more.
            set { NotifyPropertyChanged("Image"); }
            get
            {
                return ImageHelper.GetImage(indicator.OwnerAvatar, @"..\..\assets\images\avatar.jpg", imagePath =>
                {
                    Image = imagePath;
                });
            }
        }

        public string Name
        {
            get { return indicator.Name; }
        }

        public string Nickname
        {
            get { return indicator.OwnerName; }
        }
        public string Version
        {
            // Joins the major and minor numbers with a dot; for example, 2 and 3 give "2.3".
            get { return indicator.MajorVersion + "." + indicator.MinorVersion; }
        }

        public string Price
        {
            get
            {
                // For the owner, a non-NULL StoreState decides the label. Audited shows purchased
                // or the coin price, rejected offers resubmission, and pending or any other state
                // shows submitting. Otherwise State decides: audited offers store submission,
                // rejected offers republishing, and the rest show publishing. Any other user sees
                // purchased or the coin price.
                if (indicator.OwnerId == User.GetInstance().UserId)
                {
                    // 提交到超市
                    if (indicator.StoreState != IndicatorState.NULL)
                    {
                        switch (indicator.StoreState)
                        {
                            case IndicatorState.STORE_AUDITED:
                                return indicator.IsPurchased ? "已购买" : indicator.QCoin + "金币";
                            case IndicatorState.STORE_REJECTED:
                                return "重新提交";
                            case IndicatorState.STORE_PENDING:
                            default:
                                return "提交中";
                        }
                    }
                    // 发布指标
                    else
                    {
                        switch (indicator.State)
                        {
                            case IndicatorState.AUTO_AUDITED:
                                return "提交超市";
                            case IndicatorState.AUTO_REJECTED:
                                return "重新发布";
                            case IndicatorState.AUTO_PENDING:
                            default:
                                return "发布中";
                        }
                    }
                }
                // 购买指标
                return indicator.IsPurchased ? "已购买" : indicator.QCoin + "金币";
            }
        }

        public Boolean IsPublished { get { return indicator.IsPublished; } }
        public Boolean IsSaved { get { return !indicator.IsPublished; } }
        /// <summary>
        /// The icon appears only once the store has audited the indicator.
        /// </summary>
        public Boolean IsButtonIconVisible { get { return indicator.StoreState == IndicatorState.STORE_AUDITED; } }
        public string ButtonIcon { get { return "Rss"; } }
        /// <summary>
        /// An unpublished indicator shows a view-implementation label in place of Price.
        /// </summary>
        public string ButtonTitle { get { return !indicator.IsPublished ? "查看实现" : Price; } }
        /// <summary>
        /// Blank for unpublished indicators; a published one with SubCount 12 reads "销量：12".
        /// </summary>
        public string SubCount { get { return !indicator.IsPublished ? string.Empty : @"销量：" + indicator.SubCount; } }
        public bool IsPopupOpen
        {
            set { isPopupOpen = value; NotifyPropertyChanged("IsPopupOpen"); }
            get { return isPopupOpen; }
        }

        public List<IndicatorHeaderPopupItemViewMode> PopupList
        {
            set { popupList = value; NotifyPropertyChanged("PopupList"); }
            get { return popupList; }
        }

        public IndicatorHeaderViewModel(IndicatorData indicator)
        {
            // Replacing null with a fresh IndicatorData keeps every getter from dereferencing
            // null.
            this.indicator = indicator ?? new IndicatorData();
            // Only the owner gets a popup, and each key added here must match a case in
            // SelectPopupCmd.
            if (this.indicator.OwnerId == User.GetInstance().UserId)
            {
                popupList = new List<IndicatorHeaderPopupItemViewMode>();
                // A published indicator offers unpublishing and rule viewing; a saved one offers
                // publishing and deletion.
                if (this.indicator.IsPublished)
                {
                    popupList.Add(new IndicatorHeaderPopupItemViewMode("delete_published", "Times", "取消发布"));
                    popupList.Add(new IndicatorHeaderPopupItemViewMode("check_rule", "Sitemap", "查看实现"));
                }
                else
                {
                    popupList.Add(new IndicatorHeaderPopupItemViewMode("publish_saved", "Signout", "发布指标"));
                    popupList.Add(new IndicatorHeaderPopupItemViewMode("delete_saved", "TrashOutline", "删除指标"));
                }
            }

        }

        public ICommand OpenPopupCmd
        {
            get
            {
                // Each read of the property builds a new command, which only toggles IsPopupOpen.
                return new RelayCommand(() =>
                {
                    IsPopupOpen = !IsPopupOpen;
                });
            }
        }

        public ICommand SelectPopupCmd
        {
            get
            {
                return new RelayCommand<string>((key) =>
                {
                    // The popup is closed before any action runs. Keys without a case are ignored,
                    // and both delete keys share one path.
                    IsPopupOpen = false;
                    switch (key)
                    {
                        case "check_rule":
                            GetAndShowRule();
                            break;
                        case "publish_saved":
                            PublishIndicator();
                            break;
                        case "delete_saved":
                        case "delete_published":
                            DeleteIndicator();
                            break;
                    }
                });
            }
        }



        public ICommand SubscribeCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // 本人指标
                    if (indicator.OwnerId == User.GetInstance().UserId)
                    {
                        // For the owner, the action mirrors Price. A store-rejected indicator goes
                        // back to the store dialog, an auto-audited one goes to the store dialog,
                        // and an auto-rejected one is republished. Pending and store-audited
                        // indicators do nothing.
                        if (indicator.StoreState != IndicatorState.NULL)
                        {
                            if (indicator.StoreState == IndicatorState.STORE_REJECTED)
                            {
                                SubmitToStore();
                            }
                        }
                        else
                        {
                            if (indicator.State == IndicatorState.AUTO_AUDITED)
                            {
                                SubmitToStore();
                            }
                            else if (indicator.State == IndicatorState.AUTO_REJECTED)
                            {
                                PublishIndicator();
                            }
                        }
                        return;
                    }

                    // 他人指标
                    if (indicator.IsPurchased)
                    {
                        return;
                    }
                    // Only an indicator that passed the automatic audit can be bought; any other
                    // state shows a failure prompt with an empty message and a duration of 1000.
                    if (indicator.State != IndicatorState.AUTO_AUDITED)
                    {
                        MainViewModel.PromptVM.ShowFail("", 1000);
                        return;
                    }

                    string key;
                    string text;

                    // Chooses the currency. Coins are used when both prices are zero (shown as
                    // free), when only points are zero, and when both are set. Points are used
                    // only when the coin price is zero. For example, QCoin 0 and Points 50 give
                    // key POINTS and the text 使用50量豆.
                    if (indicator.QCoin == 0 && indicator.Points == 0)
                    {
                        key = "QCOIN";
                        text = "免费";
                    }
                    else if (indicator.Points == 0)
                    {
                        key = "QCOIN";
                        text = "使用" + indicator.QCoin + "金币";
                    }
                    else if (indicator.QCoin == 0)
                    {
                        key = "POINTS";
                        text = "使用" + indicator.Points + "量豆";
                    }
                    else
                    {
                        key = "QCOIN";
                        text = "使用" + indicator.QCoin + "金币";
                    }

                    if (MessageBox.Show("确定" + text + "购买此策略指标？", "购买指标", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // The int.MaxValue duration keeps the loading prompt from timing out
                        // before a callback shows the result prompt.
                        MainViewModel.PromptVM.ShowLoading("购买中", int.MaxValue);
                        IndicatorModel.PurchaseIndicatorById(indicator.IndicatorID, key, () =>
                        {
                            // Refreshing the "current" tab through the shared token lets the list
                            // views reload the new purchase state.
                            SendDefaultNotificationMessageWithToken("refresh", "current", IndicatorMainViewModel.Token);
                            MainViewModel.PromptVM.ShowSuccess("", 1000);
                        }, error =>
                        {
                            MainViewModel.PromptVM.ShowAlert("购买失败", error, new List<string>() { "知道了" }, null);
                        });
                    }
                });
            }
        }

        public ICommand OpenRuleWindowCmd
        {
            get { return new RelayCommand(() => { GetAndShowRule(); }); }
        }

        /// <summary>
        /// Fetches the full saved indicator by id before opening the rule window. The callback's
        /// parameter shadows the field, so the IndicatorID reset changes only the fetched copy, and
        /// a published indicator reaches the window with id 0.
        /// </summary>
        private void GetAndShowRule()
        {
            MainViewModel.PromptVM.ShowLoading("数据获取中", int.MaxValue);
            IndicatorModel.GetSavedIndicatorById(indicator.IndicatorID.ToString(), (IndicatorData indicator) =>
            {
                if (indicator.IsPublished){
                    indicator.IndicatorID = 0;
                }
                OpenRuleWindow(indicator);
                MainViewModel.PromptVM.ShowSuccess("", 1000);
            }, error =>
            {
                MainViewModel.PromptVM.ShowAlert("数据获取失败", error, new List<string>() { "知道了" }, null);
            });
        }

        /// <summary>
        /// Opens a non-modal IndicatorCreateWindow bound to a new IndicatorCreateWindowModel for
        /// the given data; each call opens another window.
        /// </summary>
        private void OpenRuleWindow(IndicatorData indicator)
        {
            IndicatorCreateWindow window = new IndicatorCreateWindow();
            IndicatorCreateWindowModel windowVM = new IndicatorCreateWindowModel(indicator);
            window.DataContext = windowVM;
            window.Show();
        }


        /// <summary>
        /// Serves both delete keys. After Yes, it removes the indicator by id and refreshes the
        /// current tab; No makes no request.
        /// </summary>
        private void DeleteIndicator()
        {
            if (MessageBox.Show("确定删除此指标公式？此操作不可恢复。", "删除指标", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                MainViewModel.PromptVM.ShowLoading("删除中", int.MaxValue);
                IndicatorModel.RemoveIndicatorById(indicator.IndicatorID, () =>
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
        /// Handles both first publishing and republishing. The tip and title switch on IsPublished,
        /// and the publish parameters are copied from the current fields, with Type converted to
        /// its name by IndicatorData.GetTypeName.
        /// </summary>
        private void PublishIndicator()
        {
            string tip = indicator.IsPublished ? "发布后系统会自动进行发布测试，会在5分钟左右完成，期间将不能修改此指标。 如果您确定已经修改了所有的错误，点击“是”重新发布指标。" : "发布后的指标可以在策略，选股器中使用。";
            string title = indicator.IsPublished ? "确定重新发布？" : "确认发布";
            if (MessageBox.Show(tip, title, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                MainViewModel.PromptVM.ShowLoading("发布中", int.MaxValue);
                IndicatorModel.PublishIndicator(indicator, new IndicatorPublishParams()
                {
                    Name = indicator.Name,
                    Description = indicator.Descriptoin,
                    QCoin = indicator.QCoin,
                    TestCases = indicator.TestCases,
                    Type = IndicatorData.GetTypeName(indicator.Type)
                },
                () =>
                {
                    // The published tab is refreshed first, and the refresh_detail message is
                    // delayed by 500 so that it follows that refresh.
                    SendDefaultNotificationMessageWithToken("refresh", "published", IndicatorMainViewModel.Token);
                    TimerHelper.SetTimeout(() =>
                    {
                        // 直接跳转到发布的指标
                        SendDefaultNotificationMessageWithToken("refresh_detail", new JObject { ["tab"] = "published", ["id"] = indicator.IndicatorID.ToString() }, IndicatorMainViewModel.Token);
                    }, 500, false);
                    MainViewModel.PromptVM.ShowSuccess("", 1000);
                }, error =>
                {
                    MainViewModel.PromptVM.ShowAlert("发布失败", error, new List<string>() { "知道了" }, null);
                });
            }

        }

        /// <summary>
        /// Shows the store-submission dialog modally through MvvmDialogs, with this view model as
        /// owner and a dialog model built from the indicator; ShowDialog returns once the dialog
        /// closes.
        /// </summary>
        private void SubmitToStore()
        {
            IndicatorPublishDialogModel model = new IndicatorPublishDialogModel(indicator);
            IDialogService ds = new DialogService();
            bool? result = ds.ShowDialog<IndicatorPublishDialog>(this, model);
        }

        public void Dispose()
        {

        }
    }
}
