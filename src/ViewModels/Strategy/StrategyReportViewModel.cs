/*
 * Loads one strategy's backtest report and exposes its fields as read-only bindable properties.
 * RefreshById fetches the report through StrategyModel, stores the reply in dataJSON and calls
 * NotifyAll. After that, each getter reads its value from dataJSON when it is called and does not
 * cache it. Chart properties turn URLs into images through ImageHelper with a blank placeholder,
 * and date properties format ISO strings as Chinese year-month-day text. OverFitting, Frequency
 * and Fee turn raw numbers into display text. IsVip, read from the current user, decides which
 * extra charts and period returns NotifyAll refreshes.
 */
namespace quant.ViewModels.Strategy
{
    using Models;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Windows.Input;
    using System.Windows.Media;
    using Utils;

    internal class StrategyReportViewModel : ViewModels.common.StateViewModelBase, ViewModels.common.IRefreshable
    {
        private ViewModels.common.IRefreshable parentVM;
        /// <summary>
        /// Chooses the end-date key: updated_at for published strategies, end_time otherwise.
        /// </summary>
        private bool isPublished;

        /// <summary>
        /// Set before the request is sent and left true on failure, so only RefreshCmd's
        /// ignoreLoaded call fetches the report again.
        /// </summary>
        private bool isLoaded;
        private string strategyId;
        private JToken dataJSON;

        public bool IsVip
        {
            get
            {
                // Read from the User singleton on every access, so it follows the user's current
                // level rather than the level at load time.
                return User.GetInstance().VipLevel >= 2;
            }
        }

        public bool IsPublished
        {
            get
            {
                return isPublished;
            }
        }

        public string ReportTitle
        {
            get
            {
                return IsVip ? "回溯报告专业版" : "回溯报告";
            }
        }

        public string Description
        {
            get
            {
                string description = JSONHelper.GetDataByName<string>(dataJSON, "description");
                // A missing or empty description falls back to a fixed placeholder text.
                return !string.IsNullOrEmpty(description) ? description : "暂无简介";
            }
        }

        public ImageSource AssetsBarChart
        {
            get
            {
                JToken charts = JSONHelper.GetDataByName<JToken>(dataJSON, "charts");
                string assetsBarChartUrl = JSONHelper.GetDataByName<string>(charts, "assets_curve_url");
                // A missing or empty assets_curve_url falls back to the local blank image path,
                // which is also passed to GetImage as its fallback.
                assetsBarChartUrl = string.IsNullOrEmpty(assetsBarChartUrl) ? "../../assets/images/blank-wide.png" : assetsBarChartUrl;

                // The callback raises PropertyChanged for this same property so the view calls the
                // getter again; the other chart properties follow the same pattern with their own
                // keys.
                return ImageHelper.GetImage(assetsBarChartUrl, "../../assets/images/blank-wide.png", delegate (ImageSource data)
                {
                    NotifyPropertyChanged("AssetsBarChart");
                });
            }
        }

        public ImageSource ReturnsBarChart
        {
            get
            {
                JToken charts = JSONHelper.GetDataByName<JToken>(dataJSON, "charts");
                string returnsBarUrl = JSONHelper.GetDataByName<string>(charts, "returns_bar_url");
                returnsBarUrl = string.IsNullOrEmpty(returnsBarUrl) ? "../../assets/images/blank-wide.png" : returnsBarUrl;
                return ImageHelper.GetImage(returnsBarUrl, "../../assets/images/blank-wide.png", delegate (ImageSource data)
                {
                    NotifyPropertyChanged("ReturnsBarChart");
                });
            }
        }

        public ImageSource LossBarChart
        {
            get
            {
                JToken charts = JSONHelper.GetDataByName<JToken>(dataJSON, "charts");
                string lossBarUrl = JSONHelper.GetDataByName<string>(charts, "loss_bar_url");
                lossBarUrl = string.IsNullOrEmpty(lossBarUrl) ? "../../assets/images/blank-wide.png" : lossBarUrl;
                return ImageHelper.GetImage(lossBarUrl, "../../assets/images/blank-wide.png", delegate (ImageSource data)
                {
                    NotifyPropertyChanged("LossBarChart");
                });
            }
        }

        public ImageSource GainBarChart
        {
            get
            {
                JToken charts = JSONHelper.GetDataByName<JToken>(dataJSON, "charts");
                string gainBarUrl = JSONHelper.GetDataByName<string>(charts, "gain_bar_url");
                gainBarUrl = string.IsNullOrEmpty(gainBarUrl) ? "../../assets/images/blank-wide.png" : gainBarUrl;
                return ImageHelper.GetImage(gainBarUrl, "../../assets/images/blank-wide.png", delegate (ImageSource data)
                {
                    NotifyPropertyChanged("GainBarChart");
                });
            }
        }

        public ImageSource QuartersBarChart
        {
            get
            {
                JToken charts = JSONHelper.GetDataByName<JToken>(dataJSON, "charts");
                string quartersBarUrl = JSONHelper.GetDataByName<string>(charts, "quarters_bar_url");
                quartersBarUrl = string.IsNullOrEmpty(quartersBarUrl) ? "../../assets/images/blank-wide.png" : quartersBarUrl;
                return ImageHelper.GetImage(quartersBarUrl, "../../assets/images/blank-wide.png", delegate (ImageSource data)
                {
                    NotifyPropertyChanged("QuartersBarChart");
                });
            }
        }

        public string StartTimeInDay
        {
            get
            {
                string start = JSONHelper.GetDataByName<string>(dataJSON, "start_time");
                if (string.IsNullOrEmpty(start))
                {
                    return "";
                }
                DateTime startTime = DateTimeHelper.ConvertISOStringToDateTime(start);
                // Year, month and day are joined without zero padding, e.g. 2020-03-05 gives
                // 2020年3月5日.
                return startTime.Year + "年" + startTime.Month + "月" + startTime.Day + "日";
            }
        }

        public string StartTimeInMonth
        {
            get
            {
                string startTime = StartTimeInDay;
                if (string.IsNullOrEmpty(startTime))
                {
                    return "";
                }
                // Keeps everything up to and including 月, e.g. 2020年3月5日 becomes 2020年3月; an empty
                // day string gives an empty result.
                return startTime.Substring(0, (startTime.IndexOf("月") + 1));
            }
        }


        public string EndTimeInDay
        {
            get
            {

                // Formatted the same way as StartTimeInDay; only the source key depends on
                // isPublished.
                string end = JSONHelper.GetDataByName<string>(dataJSON, isPublished ? "updated_at" : "end_time");
                if (string.IsNullOrEmpty(end))
                {
                    return "";
                }
                DateTime endTime = DateTimeHelper.ConvertISOStringToDateTime(end);
                return endTime.Year + "年" + endTime.Month + "月" + endTime.Day + "日";
            }
        }

        public string EndTimeInMonth
        {
            get
            {
                string endTime = EndTimeInDay;
                if (string.IsNullOrEmpty(endTime))
                {
                    return "";
                }
                return endTime.Substring(0, (endTime.IndexOf("月") + 1));
            }
        }

        public double Returns
        {
            get
            {
                // Each numeric getter reads one key from dataJSON through JSONHelper on every
                // access, so its value changes as soon as dataJSON is replaced.
                return JSONHelper.GetDataByName<double>(dataJSON, "returns");
            }
        }

        public double PriceChange
        {
            get
            {
                return JSONHelper.GetDataByName<double>(dataJSON, "price_change");
            }
        }

        public double ReturnsAnnual
        {
            get
            {
                return JSONHelper.GetDataByName<double>(dataJSON, "annual_return");
            }
        }

        public double PriceChangeAnnual
        {
            get
            {
                return JSONHelper.GetDataByName<double>(dataJSON, "price_change_annual");
            }
        }

        public double Returns1Year
        {
            get
            {
                return JSONHelper.GetDataByName<double>(dataJSON, "returns_1y");
            }
        }

        public double PriceChange1Year
        {
            get
            {
                return JSONHelper.GetDataByName<double>(dataJSON, "price_change_1y");
            }
        }

        public double Returns90Day
        {
            get
            {
                return JSONHelper.GetDataByName<double>(dataJSON, "returns_90d");
            }
        }

        public double PriceChange90Day
        {
            get
            {
                return JSONHelper.GetDataByName<double>(dataJSON, "price_change_90d");
            }
        }

        public double Returns30Day
        {
            get
            {
                return JSONHelper.GetDataByName<double>(dataJSON, "returns_30d");
            }
        }

        public double PriceChange30Day
        {
            get
            {
                return JSONHelper.GetDataByName<double>(dataJSON, "price_change_30d");
            }
        }

        public double MaxDrawdown
        {
            get
            {
                return JSONHelper.GetDataByName<double>(dataJSON, "max_drawdown");
            }
        }

        public string MaxDrawdownPeroid
        {
            get
            {
                return JSONHelper.GetDataByName<string>(dataJSON, "max_drawdown_period");
            }
        }

        public double WinRate
        {
            get
            {
                return JSONHelper.GetDataByName<double>(dataJSON, "win_rate");
            }
        }

        public string OverFitting
        {
            get
            {
                int risk = JSONHelper.GetDataByName<int>(dataJSON, "overfit_risk");
                const int HIGH_RISK = 75;
                const int MEDIUM_RISK = 50;
                const int LOW_RISK = 25;
                // Each boundary belongs to the lower band: above 75 is high, above 50 fairly high,
                // above 25 fairly low, and the rest low, e.g. exactly 75 gives 较高 and exactly 25
                // gives 低.
                if (risk > HIGH_RISK)
                {
                    return "高";
                }
                else if (risk > MEDIUM_RISK)
                {
                    return "较高";
                }
                else if (risk > LOW_RISK)
                {
                    return "较低";
                }
                else
                {
                    return "低";
                }
            }
        }

        public string Frequency
        {
            get
            {
                double frequency = JSONHelper.GetDataByName<double>(dataJSON, "orders_per_week");
                // Zero shows as "--"; any other value gets one decimal place, e.g. 3.14 gives 3.1.
                return frequency == 0 ? "--" : frequency.ToString("f1");
            }
        }

        public string Fee
        {
            get
            {
                double charge = JSONHelper.GetDataByName<double>(dataJSON, "fee");
                // The raw fee is divided by 10000 and shown with two decimals and a percent sign,
                // e.g. 1500 gives 0.15%; zero shows as "--".
                return charge == 0 ? "--" : (charge / 10000).ToString("f2") + "%";
            }
        }

        public StrategyReportViewModel(ViewModels.common.IRefreshable parentVM, string strategyId, bool isLoadingImmediately = false, bool isPublished = true)
        {
            this.parentVM = parentVM;
            this.isPublished = isPublished;
            this.strategyId = strategyId;
            // The view stays in the waiting state until a load begins.
            IsWaiting = true;

            if (isLoadingImmediately)
            {
                RefreshById(strategyId);
            }
        }

        public void RefreshById(string id = null, bool ignoreLoaded = false)
        {
            if (isLoaded && !ignoreLoaded)
            {
                return;
            }

            if (id != null)
            {
                strategyId = id;
            }

            // Without an id the view stays waiting and isLoaded stays false, so a later call with
            // an id can still load.
            if (string.IsNullOrEmpty(strategyId))
            {
                IsWaiting = true;
                return;
            }

            IsLoading = true;

            isLoaded = true;

            StrategyModel.GetStrategyBacktestReport(strategyId)
                .Then(delegate (JToken data)
                {
                    // dataJSON is replaced before NotifyAll so every getter the view calls again
                    // sees the new report; IsSuccessful is set only after that.
                    dataJSON = data;
                    NotifyAll();
                    
                    IsSuccessful = true;
                },
                delegate (string error)
                {
                    // A failed request leaves any earlier dataJSON in place.
                    IsFailed = true;
                });
        }

        /// <summary>
        /// Lists the properties the view reads again after a load; a new property derived from
        /// dataJSON must be added here, or the view keeps showing its old value.
        /// </summary>
        private void NotifyAll()
        {
            NotifyPropertyChanged("IsVip");
            NotifyPropertyChanged("IsPublished");
            NotifyPropertyChanged("ReportTitle");
            NotifyPropertyChanged("Description");
            NotifyPropertyChanged("AssetsBarChart");

            NotifyPropertyChanged("StartTimeInDay");
            NotifyPropertyChanged("StartTimeInMonth");
            NotifyPropertyChanged("EndTimeInDay");
            NotifyPropertyChanged("EndTimeInMonth");

            NotifyPropertyChanged("Returns");
            NotifyPropertyChanged("PriceChange");
            NotifyPropertyChanged("ReturnsAnnual");
            NotifyPropertyChanged("PriceChangeAnnual");
            NotifyPropertyChanged("MaxDrawdown");
            NotifyPropertyChanged("MaxDrawdownPeroid");
            NotifyPropertyChanged("WinRate");
            NotifyPropertyChanged("OverFitting");
            NotifyPropertyChanged("Frequency");
            NotifyPropertyChanged("Fee");

            // The charts and period returns below are notified only for VIP users, so for other
            // users the view does not read them again after a load.
            if (IsVip)
            {
                NotifyPropertyChanged("ReturnsBarChart");
                NotifyPropertyChanged("LossBarChart");
                NotifyPropertyChanged("GainBarChart");
                NotifyPropertyChanged("QuartersBarChart");

                NotifyPropertyChanged("Returns1Year");
                NotifyPropertyChanged("PriceChange1Year");
                NotifyPropertyChanged("Returns90Day");
                NotifyPropertyChanged("PriceChange90Day");
                NotifyPropertyChanged("Returns30Day");
                NotifyPropertyChanged("PriceChange30Day");
            }
        }


        public ICommand RefreshCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Reloads the current id and bypasses the isLoaded guard.
                    RefreshById(strategyId, true);
                });
            }
        }

    }
}
