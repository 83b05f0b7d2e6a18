/*
 * Backs the modal dialog that submits an indicator to the store. Init fills the title, button
 * texts, name and description from the indicator, with price 100 and payment type 1. The pay-type
 * toggles reset Price to 100, and the Price setter clamps to the chosen type's range.
 * PublishIndicator flashes the name check when the name is empty. Otherwise it builds the publish
 * parameters and either submits them through IndicatorModel with loading and result prompts, or
 * hands them to a caller-supplied callback, and then closes the window given to SetWindow.
 */
using MvvmDialogs;
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace quant.ViewModels.Indicator
{
    class IndicatorPublishDialogModel : ViewModelBase, IModalDialogViewModel
    {
        /// <summary>
        /// Set only through SetWindow. While it is null, publishing closes no window.
        /// </summary>
        private Window window;

        /// <summary>
        /// When null, publishing submits to the store from this class. Otherwise the callback
        /// receives the parameters and this class sends no request.
        /// </summary>
        private Action<IndicatorPublishParams> publishCallback;

        private IndicatorData indicator;

        /// <summary>
        /// 弹框标题
        /// </summary>
        private string title;

        /// <summary>
        /// 选项名称
        /// </summary>
        private string name;
        /// <summary>
        /// 选项描述
        /// </summary>
        private string description;
        /// <summary>
        /// 积分或虚拟币价格
        /// </summary>
        private int price;

        /// <summary>
        /// 支付类型，0为积分, 1为虚拟币
        /// </summary>
        private int payType;
        /// <summary>
        /// 取消按钮标题
        /// </summary>
        private string cancelTitle;
        /// <summary>
        /// 确定按钮标题
        /// </summary>
        private string confirmTitle;

        private bool isShowVipWarning;


        public string Title
        {
            get
            {
                return title;
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// While true, IsNameValid reports true even for an empty name. PublishIndicator toggles it
        /// through the timer helper to flash the validation state.
        /// </summary>
        private bool isNameValidSet;
        public bool IsNameValid
        {
            get
            {
                return isNameValidSet || !string.IsNullOrEmpty(name);
            }
            set
            {
                NotifyPropertyChanged("IsNameValid");
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                NotifyPropertyChanged("Description");
            }
        }

        /// <summary>
        /// 销售价格，对应虚拟币和积分
        /// 积分价格范围[100, 999], 整数
        /// 虚拟币价格范围[10, 500], 整数
        /// </summary>
        public string Price
        {
            get
            {
                return price.ToString();
            }
            set
            {
                int tempPrice = 0;
                // Unparsable text leaves 0, which the clamp then raises to the minimum. For
                // example, with QCoin "abc" becomes 10 and "800" becomes 500; with points "50"
                // becomes 100.
                int.TryParse(value, out tempPrice);
                // 虚拟币
                if (IsQCoin)
                {
                    tempPrice = tempPrice < 10 ? 10 : tempPrice;
                    tempPrice = tempPrice > 500 ? 500 : tempPrice;
                }
                // 积分
                if (IsPoints)
                {
                    tempPrice = tempPrice < 100 ? 100 : tempPrice;
                    tempPrice = tempPrice > 999 ? 999 : tempPrice;
                }
                price = tempPrice;
                // Raised even when the value was clamped, so a bound text box shows the corrected
                // number.
                NotifyPropertyChanged("Price");
            }

        }
        /// <summary>
        /// 表示选择的支付方式是虚拟币
        /// </summary>
        public bool IsQCoin
        {
            get
            {
                return payType == 1;
            }
            set
            {
                // The incoming value is not read; any set selects QCoin. Price is then reset to
                // 100, which stays 100 inside the QCoin range [10, 500].
                payType = 1;
                Price = "100";
                NotifyPropertyChanged("IsQCoin");
                NotifyPropertyChanged("IsPoints");
            }
        }
        public bool IsShowVipWarnning
        {
            get
            {
                return isShowVipWarning;
            }
            set
            {
                isShowVipWarning = value;
                NotifyPropertyChanged("IsShowVipWarnning");
            }
        }
        /// <summary>
        /// 表示选择的支付方式是积分
        /// </summary>
        public bool IsPoints
        {
            get
            {
                return payType == 0;
            }
            set
            {
                // Any set selects points. The reset to 100 is also the lowest points price.
                payType = 0;
                Price = "100";
                NotifyPropertyChanged("IsQCoin");
                NotifyPropertyChanged("IsPoints");
            }
        }

        public string CancelTitle
        {
            get
            {
                return cancelTitle;
            }
        }
        public string ConfirmTitle
        {
            get
            {
                return confirmTitle;
            }
        }
        public bool? DialogResult
        {
            get
            {
                // Reports true whatever way the dialog was closed.
                return true;
            }
        }

        public IndicatorPublishDialogModel(IndicatorData indicator)
        {
            this.publishCallback = null;
            Init(indicator);
        }
        public IndicatorPublishDialogModel(IndicatorData indicator, Action<IndicatorPublishParams> publishCallback)
        {

            this.publishCallback = publishCallback;
            Init(indicator);
        }

        public ICommand CloseWindowCmd
        {
            get
            {
                // A new command is built on each read. The window to close arrives as the command
                // parameter.
                return new RelayCommand<Window>(o => { o.Close(); });
            }
        }

        public ICommand PublishIndicator
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // An empty name stops publishing. The name check is flashed by alternating
                    // isNameValidSet false and true through TimerHelper, with 300 and 5 passed to
                    // it.
                    if (!IsNameValid)
                    {
                        TimerHelper.SetIntervalForTimesInTurns(() =>
                        {
                            isNameValidSet = false;
                            NotifyPropertyChanged("IsNameValid");
                        }, () =>
                        {
                            isNameValidSet = true;
                            NotifyPropertyChanged("IsNameValid");
                        }, 300, 5, false, false);
                        return;
                    }

                    IndicatorPublishParams publishParams = new IndicatorPublishParams();
                    // Every submission from this dialog is marked PRIVATE.
                    publishParams.Access = "PRIVATE";
                    publishParams.Description = this.Description;
                    publishParams.Name = this.Name;
                    publishParams.Type = IndicatorData.GetTypeSymbolName(this.indicator.Type);
                    publishParams.TestCases = this.indicator.TestCases;
                    // A zero price would be sent as 100. Only the field that matches payType gets
                    // the price. For example, IsQCoin with price 50 gives QCoin 50 and Points 0.
                    int payPrice = price == 0 ? 100 : price;
                    publishParams.QCoin = IsQCoin ? payPrice : 0;
                    publishParams.Points = IsPoints ? payPrice : 0;

                    // 发布到商城逻辑
                    if (publishCallback == null)
                    {

                        // The loading prompt is given int.MaxValue as its duration, so only the
                        // success or alert prompt in the callbacks replaces it.
                        MainViewModel.PromptVM.ShowLoading("提交中", int.MaxValue);
                        IndicatorModel.SubmitToStore(this.indicator.IndicatorID, publishParams, () =>
                        {
                            SendDefaultNotificationMessageWithToken("refresh", "published", IndicatorMainViewModel.Token);
                            // The detail refresh, carrying the published tab and this indicator's
                            // id, is sent 500 ms after the list refresh message.
                            TimerHelper.SetTimeout(() =>
                            {
                                SendDefaultNotificationMessageWithToken("refresh_detail", new JObject { { "tab", "published" }, { "id", this.indicator.IndicatorID.ToString() } }, IndicatorMainViewModel.Token);
                            }, 500, false);
                            MainViewModel.PromptVM.ShowSuccess("", 1000);
                        }, (error) =>
                        {

                            MainViewModel.PromptVM.ShowAlert("提交失败", error, new List<string>() { "知道了" }, null);
                        });
                    }
                    // 如果外部传入了处理逻辑
                    else
                    {
                        publishCallback(publishParams);
                    }

                    // Closing does not depend on the outcome; it runs after either branch returns.
                    if (window != null)
                    {
                        window.Close();
                    }
                });
            }
        }

        public void SetWindow(Window win)
        {
            this.window = win;
        }

        private void Init(IndicatorData indicator)
        {
            this.indicator = indicator;
            title = "提交到指标超市";
            cancelTitle = "取消";
            confirmTitle = "提交";
            name = indicator.Name;
            description = indicator.Descriptoin;
            price = 100;
            // Starts on QCoin with price 100, which is inside the QCoin range [10, 500].
            payType = 1;
        }
    }
}
