/*
 * Backs the dialog that publishes a strategy or edits the settings of one already published. The
 * PublishType chosen at construction sets the titles and decides which StrategyModel call
 * ConfirmCommand makes. Property setters filter or clamp input as it arrives: Name rejects
 * disallowed characters, Qcoin and Points are clamped to ranges, and Invisible needs VIP level 3.
 * ConfirmCommand builds a JSON payload from the current fields and reports progress and results
 * through the supplied PromptViewModel. It runs successCallback on success and closes the window
 * right after it sends the request.
 */
using MvvmDialogs;
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using quant.ViewModels.common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace quant.ViewModels.Strategy
{
    class StrategyPublishSettingDialogModel : ViewModelBase, IModalDialogViewModel, INotifyPropertyChanged
    {
        public enum PublishType
        {
            UPDATE,
            PUBLISH
        };
        private enum ChargeType { QCOIN, POINTS };

        /// <summary>
        /// Always true, whichever button closes the dialog.
        /// </summary>
        public bool? DialogResult => true;


        public string Title { 
            get
            {
                return publishType == PublishType.PUBLISH ? "发布策略" : "发布设置";
            }
        }
        public string CancelTitle => "取消";
        public string ConfirmTitle
        {
            get
            {
                return publishType == PublishType.PUBLISH ? "发布" : "保存";
            }
        }

        private bool isNameValid;
        public bool IsNameValid { 
            get {
                return isNameValid;
            }
            set {
                isNameValid = value;
                NotifyPropertyChanged("IsNameValid");
            }
        }

        private PublishType publishType;
        private PromptViewModel pVM;
        
        private string id;
        private string name;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // Matches any run of characters other than ASCII letters, digits and CJK unified
                // ideographs U+4E00 to U+9FFF, e.g. "ab c" is rejected for its space while "策略1"
                // is kept.
                Regex r = new Regex("[^A-Za-z0-9\\u4e00-\\u9fff]+");
                // A null value is tested as an empty string, finds no match and is stored as null.
                bool hasInvalidChars = r.IsMatch(value ?? "");
                if (!hasInvalidChars)
                {
                    name = value;
                }
                // Raised even when the value is rejected, so the bound text box reads the property
                // again and shows the previous name.
                NotifyPropertyChanged("Name");
            }
        }

        private string description;
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
                NotifyPropertyChanged("Description");
            }
        }

        private int qcoin;
        private int points;
        public string Qcoin
        {
            get
            {
                return qcoin.ToString();
            }
            set
            {
                // Text that fails to parse becomes 1, which the clamp below raises to 10; the
                // result always lies in 10 to 500, e.g. "800" gives 500.
                if (!int.TryParse(value, out qcoin))
                {
                    qcoin = 1;
                }
                qcoin = qcoin > 500 ? 500 : qcoin;
                qcoin = qcoin < 10 ? 10 : qcoin;

                NotifyPropertyChanged("Qcoin");
            }
        }
        public string Points
        {
            get
            {
                return points.ToString();
            }
            set
            {
                // Same scheme as Qcoin with the range 100 to 999, e.g. "abc" gives 1 and then 100.
                if (!int.TryParse(value, out points))
                {
                    points = 1;
                }
                points = points > 999 ? 999 : points;
                points = points < 100 ? 100 : points;

                NotifyPropertyChanged("Points");
            }
        }

        private bool invisible;
        public bool Invisible { 
            get
            {
                return invisible;
            }
            set
            {
                // Turning invisibility on requires VipLevel 3 or more; otherwise the flag stays
                // false, and the notification makes the bound control show that.
                if (value && User.GetInstance().VipLevel < 3)
                {
                    invisible = false;
                }
                else
                {
                    invisible = value;
                }
                NotifyPropertyChanged("Invisible");
            }
        }

        private Action successCallback;

        private ChargeType chargeType;
        public bool IsQcoin
        {
            get
            {
                return chargeType == ChargeType.QCOIN;
            }
            // The assigned value is ignored: any assignment, even false, selects QCOIN, and both
            // radio-style properties are notified so they stay opposite.
            set
            {
                chargeType = ChargeType.QCOIN;
                NotifyPropertyChanged("IsQcoin");
                NotifyPropertyChanged("IsPoints");
            }
        }
        public bool IsPoints
        {
            get
            {
                return chargeType == ChargeType.POINTS;
            }
            // Like IsQcoin, any assignment selects POINTS.
            set
            {
                chargeType = ChargeType.POINTS;
                NotifyPropertyChanged("IsQcoin");
                NotifyPropertyChanged("IsPoints");
            }
        }

        public StrategyPublishSettingDialogModel(PublishType type,
            PromptViewModel pvm,
            string id,
            string name,
            string description,
            int qcoin,
            int points,
            bool invisible,
            Action successCallback)
        {
            isNameValid = true;

            publishType = type;
            pVM = pvm;
            
            this.id = id;
            this.name = name;
            this.description = description;

             // Publishing always starts at 100, while an update keeps the given price when it is
             // positive and falls back to 100 otherwise. Neither path goes through the Qcoin
             // clamp, and points starts at 0 whatever argument is passed.
             this.qcoin = type == PublishType.PUBLISH ? 100 : (qcoin > 0 ? qcoin : 100);
            this.points = 0;
            this.invisible = invisible;
            this.successCallback = successCallback;

            // The charge type always starts as QCOIN, whatever the stored settings are.
            chargeType = ChargeType.QCOIN;
        }


        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand<Window>((o) =>
                {
                    o.Close();
                });
            }
        }
        public ICommand ConfirmCommand
        {
            get
            {
                return new RelayCommand<Window>((window) =>
                {
                    // An empty or null name stops before any request; the timer helper sets
                    // IsNameValid false and then true every 150 ms for 4 rounds so the view can
                    // flash the name field.
                    if (string.IsNullOrEmpty(name))
                    {
                        TimerHelper.SetIntervalForTimesInTurns(intervalHandler: () =>
                        {
                            IsNameValid = false;
                        }, delayHandler: () =>
                        {
                            IsNameValid = true;
                        }, millesecond:150, times: 4);
                        return;
                    }

                    pVM.ShowLoading(publishType == PublishType.UPDATE ? "更新发布中，请稍后" : "发布中");

                    // With POINTS selected, qcoin is sent as 100, and points is always sent as 0,
                    // so the value typed into Points does not reach the payload.
                    var payload = new JObject()
                    {
                        { "name", name },
                        { "description", description },
                        { "qcoin", chargeType == ChargeType.QCOIN ? qcoin : 100 },
                        { "points", 0 },
                        { "invisible", invisible }
                    };
                    if (publishType == PublishType.UPDATE)
                    {
                        StrategyModel.UpdatePublishedStrategyById(id, payload)
                            .Then(delegate (JToken data)
                                {
                                    successCallback?.Invoke();

                                    pVM.ShowSuccess("", 1000);
                                },
                                delegate (String error)
                                {       
                                    pVM.ShowAlert("更新失败", error, new List<string>() { "知道了" });
                                }
                            );
                    }
                    else if (publishType == PublishType.PUBLISH)
                    {
                        StrategyModel.PublishStrategy(id, payload)
                            .Then(delegate (JToken data)
                            {

                                successCallback?.Invoke();

                                pVM.ShowSuccess("", 1000);
                            },
                                delegate (String error)
                                {
                                    pVM.ShowAlert("发布失败", error, new List<string>() { "知道了" });
                                }
                             );

                    }

                    // The window closes as soon as the request is sent; success and failure are
                    // then shown through pVM, not through this dialog.
                    window.Close();

                });
            }
        }

    }
}
