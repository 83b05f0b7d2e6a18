/*
 * Loads one strategy's backtest summary and, once the backtest has finished, builds the header,
 * report and tabs view models. While the backtest is still running, it polls the progress endpoint
 * every five seconds and animates a progress bar. RefreshById starts each load by stopping the
 * timers and storing a new object in refreshSessionId; every callback compares against the object
 * it captured, so responses from an earlier load are ignored. The state flags inherited from the
 * base class select which stage the view shows. A SUCCESS poll animates the bar to 100 and then
 * runs the load again.
 */
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using quant.ViewModels.common;
using quant.Views;
using System;
using System.Windows.Input;

namespace quant.ViewModels.Strategy
{
    class StrategyDetailViewModel : StateViewModelBase, IRefreshable, IDisposable
    {
        /// <summary>
        /// Handle of the five-second poll; 0 means none is running.
        /// </summary>
        private int timerHandle;
        /// <summary>
        /// Handle of the 50 ms animation ticker used by SetProgressValue; 0 means no animation is
        /// running.
        /// </summary>
        private int innerTimerHandle;

        private double progess;
        public double Progess
        {
            get
            {
                return this.progess;
            }
            set
            {
                this.progess = value;
                this.NotifyPropertyChanged("Progess");
            }
        }

        private double startTime;
        private int seconds;
        /// <summary>
        /// Formats elapsed whole seconds: 45 gives 45s and 125 gives 2m5s; seconds only advances
        /// inside animation ticks.
        /// </summary>
        public string Duration
        {
            get
            {
                if (this.seconds < 60)
                {
                    return this.seconds.ToString() + "s";
                }
                return this.seconds / 60 + "m" + this.seconds % 60 + "s";
            }
        }

        private bool isPublished;
        public bool IsPublished
        {
            get
            {
                return this.isPublished;
            }
            set
            {
                this.isPublished = value;
                this.NotifyPropertyChanged("IsPublished");
            }
        }

        private string errorMessage = "获取数据失败";
        public string ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }
            set
            {
                this.errorMessage = value;
                this.NotifyPropertyChanged("ErrorMessage");
            }
        }

        private StrategyHeaderViewModel headerViewModel;
        public StrategyHeaderViewModel HeaderViewModel
        {
            get
            {
                return this.headerViewModel;
            }
            set
            {
                this.headerViewModel = value;
                this.NotifyPropertyChanged("HeaderViewModel");
            }
        }

        private StrategyReportViewModel reportViewModel;
        public StrategyReportViewModel ReportViewModel
        {
            get
            {
                return this.reportViewModel;
            }
            set
            {
                this.reportViewModel = value;
                this.NotifyPropertyChanged("ReportViewModel");
            }
        }

        private StrategyDetailTabsViewModel tabsViewModel;
        public StrategyDetailTabsViewModel TabsViewModel
        {
            get
            {
                return this.tabsViewModel;
            }
            set
            {
                this.tabsViewModel = value;
                this.NotifyPropertyChanged("TabsViewModel");
            }
        }

        private string strategyId;
        /// <summary>
        /// Serializes only the start of a refresh; the callbacks run later, outside the lock, and
        /// rely on refreshSessionId instead.
        /// </summary>
        private object refreshSessionLock = new object();
        public StrategyDetailViewModel(string strategyId)
        {
            this.RefreshById(strategyId);
        }

        public void RefreshById(string id = null, bool isForced = false)
        {
            lock (this.refreshSessionLock)
            {
                this.ReleaseTimer();
                // A fresh object per call acts as the session token; reference comparison in the
                // callbacks discards results from loads that a later call replaced.
                var sessionId = new object();
                this.refreshSessionId = sessionId;

                this.strategyId = id;
                // A null or empty id sends no request and puts the view in the idle state.
                if (!string.IsNullOrEmpty(this.strategyId))
                {
                    base.IsLoading = true;
                    StrategyModel
                        .GetStrategyBacktestSummary(this.strategyId)
                        .Then((data) =>
                        {
                            if (this.refreshSessionId != sessionId)
                            {
                                return;
                            }
                            this.IsPublished = JSONHelper.GetDataByName<bool>(data, "published");
                            // A missing state is treated like SUCCESS; any other state means the
                            // backtest is still running.
                            if (data["state"] == null || JSONHelper.GetDataByName<string>(data, "state") == "SUCCESS")
                            {
                                this.TabsViewModel = new StrategyDetailTabsViewModel(this, this.strategyId);
                                this.HeaderViewModel = new StrategyHeaderViewModel(this, this.strategyId, data);
                                this.ReportViewModel = new StrategyReportViewModel(this, this.strategyId, true, this.IsPublished);

                                // The new child view models are assigned first, and the switch to
                                // the success state follows 500 ms later.
                                TimerHelper.SetTimeout(() =>
                                {
                                    base.IsSuccessful = true;
                                }, 500);
                            }
                            else
                            {
                                // 正在回测中
                                this.Pending(JSONHelper.GetDataByName<string>(data, "backtesting_key"));
                            }
                        }, (error) =>
                        {
                            if (this.refreshSessionId != sessionId)
                            {
                                return;
                            }
                            TimerHelper.SetTimeout(() =>
                            {
                                base.IsFailed = true;
                            }, 300);
                        });
                }
                else
                {
                    base.IsIdle = true;
                }
            }
        }

        public void Dispose()
        {
            this.ReleaseTimer();
        }

        /// <summary>
        /// Without a backtesting key there is nothing to poll, so the view goes straight to failed.
        /// Otherwise startTime is stamped in milliseconds for Duration, and polling begins.
        /// </summary>
        private void Pending(string backtestingKey)
        {
            if (string.IsNullOrEmpty(backtestingKey))
            {
                base.IsFailed = true;
                return;
            }

            base.IsWaiting = true;

            this.startTime = quant.Utils.DateTimeHelper.GetCurrentTimeInMilliseconds();

            this.timerHandle = TimerHelper.SetInterval(() =>
            {
                this.GetProgress(backtestingKey);
            }, 5000, true);
        }

        /// <summary>
        /// Animates Progess toward value over duration ms in 50 ms ticks. Values not above the
        /// current one are ignored, and any running animation is cancelled first. Durations under
        /// 100 ms set the value at once; 0 to 47.5 over 20000 ms gives 400 ticks of 0.11875.
        /// </summary>
        private void SetProgressValue(double value, int duration, Action callback = null)
        {
            if (value <= this.progess) return;
            if (this.innerTimerHandle != 0)
            {
                TimerHelper.ClearInterval(this.innerTimerHandle);
                this.innerTimerHandle = 0;
            }

            if (duration <= 0 || (duration / 50) <= 1)
            {
                this.Progess = value;
            }
            else
            {
                int times = duration / 50;
                double step = (value - this.progess) / times;
                this.innerTimerHandle = TimerHelper.SetInterval(() =>
                {
                    this.Progess += step;
                    // Whole seconds since Pending stamped startTime; Duration is notified only
                    // when this count grows.
                    int temp = (int)((DateTimeHelper.GetCurrentTimeInMilliseconds() - startTime) / 1000);
                    if (temp > this.seconds)
                    {
                        this.seconds = temp;
                        this.NotifyPropertyChanged("Duration");
                    }
                    // After the last tick the ticker stops and the callback runs, so the callback
                    // fires only if no later call cancelled this animation.
                    if (--times <= 0)
                    {
                        TimerHelper.ClearInterval(this.innerTimerHandle);
                        this.innerTimerHandle = 0;
                        if (callback != null)
                        {
                            callback();
                        }
                    }
                }, 50, false);
            }
        }

        private void GetProgress(string backtestingKey)
        {
            StrategyModel
                .GetBacktestProgress(backtestingKey, this.isPublished)
                .Then((progress) =>
                {
                    string state = JSONHelper.GetDataByName<string>(progress, "state");
                    if (string.IsNullOrEmpty(state) || state == "FAIL")
                    {
                        this.ReleaseTimer();
                        this.ErrorMessage = "计算出错";
                        base.IsFailed = true;
                    }
                    else if (state == "SUCCESS")
                    {
                        // Finishes the bar over 500 ms (10 ticks), then reloads with the same id
                        // so the summary is fetched again.
                        this.SetProgressValue(100.0, 500, () =>
                        {
                            this.RefreshById(this.strategyId, true);
                        });
                    }
                    else
                    {
                        // Moves the target halfway toward 95, so the bar stays below 95 until
                        // SUCCESS: from 0 the target is 47.5. A poll every 5 s cancels the 20 s
                        // animation after about 100 ticks, so the next target starts from about
                        // 11.875 and is 53.4375.
                        double newValue = (95 + this.progess) / 2;
                        this.SetProgressValue(newValue, 20000);
                    }
                }, (error) =>
                {
                    base.IsFailed = true;
                    this.ReleaseTimer();
                });
        }

        /// <summary>
        /// Called at the start of every refresh, on Dispose and on polling failure. It resets the
        /// backing fields directly, which raises no property-change notification.
        /// </summary>
        private void ReleaseTimer()
        {
            if (this.timerHandle != 0)
            {
                TimerHelper.ClearInterval(this.timerHandle);
            }
            if (this.innerTimerHandle != 0)
            {
                TimerHelper.ClearInterval(this.innerTimerHandle);
            }
            this.timerHandle = 0;
            this.innerTimerHandle = 0;
            this.progess = 0;
            this.seconds = 0;
            this.startTime = 0;
        }

        /// <summary>
        /// Identity token of the latest RefreshById call; only reference equality matters.
        /// </summary>
        private object refreshSessionId;

        /// <summary>
        /// Re-runs the load for the current id; a null id sends the view to idle.
        /// </summary>
        public ICommand RefreshStrategyCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    this.RefreshById(this.strategyId);
                });
            }
        }
    }
}
