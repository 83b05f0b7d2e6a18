/*
 * View model for the dialog that chooses a backtest period: a start year, a start month and a
 * length in months. Duration formats the resulting range, and every read of it also queues a save
 * of the current choice to the SQLite key-value cache, keyed by the type name. The constructor
 * restores that saved choice. Confirm closes the window and passes the start and end times to the
 * callback as Unix times.
 */
using MvvmDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using quant.Utils;
using quant.ViewModels.common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace quant.ViewModels.Strategy
{
    class StrategyBacktestTimeDialogModel : ViewModelBase, MvvmDialogs.IModalDialogViewModel, INotifyPropertyChanged
    {
        private PromptViewModel pVM;
        private Action<int, int> successCallback;

        /// <summary>
        /// This is fixed at true, whatever button closes the dialog.
        /// </summary>
        public bool? DialogResult => true;
        public string Title { get => "回溯时间选择"; }
        public string CancelTitle { get => "取消"; }
        public string ConfirmTitle { get => "开始回溯"; }
        /// <summary>
        /// GetStartTime passes these labels through NumberHelper.ParseInt to get the numbers used
        /// to build the DateTime.
        /// </summary>
        private static readonly List<string> years = new List<string> { "2005年", "2006年", "2007年", "2008年", "2009年", "2010年", "2011年", "2012年", "2013年", "2014年", "2015年", "2016年", "2017年" };
        private static readonly List<string> months = new List<string> { "1月", "2月", "3月", "4月", "5月", "6月", "7月", "8月", "9月", "10月", "11月", "12月" };
        public List<string> Years => years;
        public List<string> Months => months;
        private string year;
        private string month;
        private int monthCount;
        public String Month
        {
            get => month;
            set
            {
                month = value;
                NotifyPropertyChanged("Month");
                // Duration is notified as well, so the displayed range follows each change of
                // selection.
                NotifyPropertyChanged("Duration");
            }
        }
        public String Year
        {
            get => year;
            set
            {
                year = value;
                NotifyPropertyChanged("Year");
                NotifyPropertyChanged("Duration");
            }
        }
        public string MonthCount
        {
            // Exposed as a string for text binding; the backing value stays an int.
            get => monthCount + "";
            set
            {
                // Unparsable input resets to 12, and the result is then clamped to 1..60. For
                // example, "abc" gives 12, "0" gives 1 and "75" gives 60.
                if (!int.TryParse(value, out monthCount))
                {
                    monthCount = 12;
                }
                monthCount = monthCount < 1 ? 1 : monthCount;
                monthCount = monthCount > 60 ? 60 : monthCount;
                NotifyPropertyChanged("MonthCount");
                NotifyPropertyChanged("Duration");
            }
        }
        public string Duration
        {
            get
            {
                // Reading the range also stores the current choice. For example, Y年 with 3月 and a
                // count of 12 gives "Y年3月 ~ (Y+1)年3月" when both dates lie before now.
                SetCache();
                DateTime startTime = GetStartTime();
                DateTime endTime = GetEndTime();
                return startTime.Year + "年" + startTime.Month + "月 ~ " + endTime.Year + "年" + endTime.Month + "月";
            }
        }

        public StrategyBacktestTimeDialogModel(PromptViewModel pVM, Action<int, int> successCallback)
        {
            this.pVM = pVM;
            this.successCallback = successCallback;
            // The cached value has the form "year,month,count" as written by SetCache. Any entry
            // that throws while being split or parsed falls back to the defaults.
            string result = SQLiteCache.GetKeyValueDataString(GetType().ToString());
            if (!String.IsNullOrEmpty(result))
            {
                try
                {
                    string[] splits = result.Split(',');
                    year = splits[0];
                    month = splits[1];
                    monthCount = NumberHelper.ParseInt(splits[2]);
                }
                catch
                {
                    Init();
                }
            }
            else
            {
                Init();
            }
        }

        private void Init()
        {
            monthCount = 12;
            // The defaults are the current month of the previous year, spanning 12 months.
            year = (DateTime.Now.Year - 1) + "年";
            month = DateTime.Now.Month + "月";
        }


        private DateTime GetStartTime()
        {
            DateTime result = new DateTime(NumberHelper.ParseInt(year), NumberHelper.ParseInt(month), 1);
            // The start is capped at the current moment, so a start in the future becomes "now".
            return result < DateTime.Now ? result : DateTime.Now;
        }

        private DateTime GetEndTime()
        {
            // The end is the start plus monthCount months, also capped at now, so the actual range
            // can be shorter than monthCount.
            DateTime result = GetStartTime().AddMonths(monthCount);
            return result < DateTime.Now ? result : DateTime.Now;
        }

        private void SetCache()
        {
            // The write is queued through TimerHelper.SetTimeout instead of being done inline in
            // the Duration getter.
            TimerHelper.SetTimeout(() =>
            {
                //存储最近的一次选项
                SQLiteCache.SetKeyValueDataString(GetType().ToString(), year + "," + month + "," + monthCount);
            }, 10);

        }

        public ICommand CancelCommand =>
             new RelayCommand<Window>
             (
                 (window) => //Lambda
                 {
                     window.Close();
                 }
             );




        public ICommand ConfirmCommand =>
             new RelayCommand<Window>
             (
                 (window) => //Lambda
                 {
                     // The window is closed before the callback runs, and both bounds are
                     // recomputed at this moment.
                     window.Close();
                     successCallback?.Invoke(DateTimeHelper.ConvertDateTimeToUnixTime(GetStartTime()), DateTimeHelper.ConvertDateTimeToUnixTime(GetEndTime()));
                 }
             );
    }
}
