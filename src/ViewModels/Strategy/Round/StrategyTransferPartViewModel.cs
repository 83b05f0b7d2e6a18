/*
 * Edits a strategy's switch schedule in one of two modes: every N days, or a fixed period chosen
 * from a label table plus a first or last trading day. Each setter updates its own field and calls
 * RefreshRule. RefreshRule copies the fields for the current mode into the shared
 * StrategySwitchData and reassigns SwitchData to notify bindings. Init loads the fields from that
 * data and treats a period of day as day mode.
 */
using quant.Models;
using quant.ViewModels.Strategy.Common;
using System;
using System.Collections.Generic;

namespace quant.ViewModels.Strategy.Round
{
    class StrategyTransferPartViewModel : StrategyRulePartViewModel
    {
        private StrategySwitchData switchData;             // 换仓数据
        private bool isByDay;                               // 日频换仓
        private string switchPeroid;                        // 换仓频率
        /// <summary>
        /// Multiplier for the period, for example 2 for month_2.
        /// </summary>
        private int switchN;                                // 换仓频率
        private int switchTradeday;                         // 换仓交易日
        /// <summary>
        /// Day count for day mode. The DayN setter keeps it within 1..100, while Init copies the
        /// stored N as it is.
        /// </summary>
        private int dayN;

        #region binding attributes
        public StrategySwitchData SwitchData { get { return switchData; } set { switchData = value; NotifyPropertyChanged("SwitchData"); } }

        public bool IsByDay { get { return isByDay; } set { isByDay = value; NotifyPropertyChanged("IsByDay"); RefreshRule(); } }

        /// <summary>
        /// Shares isByDay with IsByDay but raises only its own notification. RefreshRule is called
        /// only from the IsByDay setter.
        /// </summary>
        public bool IsNotByDay { get { return !isByDay; } set { isByDay = !value; NotifyPropertyChanged("IsNotByDay"); } }

        /// <summary>
        /// Parallel to switchSymbolArray: a label and the symbol at the same index belong together,
        /// and each symbol has the form period_N.
        /// </summary>
        private readonly List<string> switchNameArray = new List<string>() { "每周", "每月", "每2月", "每季度", "每半年", "每年" };

        private readonly List<string> switchSymbolArray = new List<string>() { "week_1", "month_1", "month_2", "quarter_1", "quarter_2", "year_1" };

        public List<string> SwitchNameArray { get { return switchNameArray; } }

        public List<string> SwitchSymbolArray { get { return switchSymbolArray; } }

        public string SwitchNameString
        {
            get
            {
                // Looks up the label by rebuilding the symbol, e.g. period "month" and N 2 give
                // "month_2", which maps to "每2月"; a pair not in the table, such as a "day" period
                // left over from day mode, falls back to the weekly label.
                if (IsNotByDay)
                {
                    int index = switchSymbolArray.IndexOf(switchPeroid + "_" + switchN);
                    return index >= 0 ? switchNameArray[index] : switchNameArray[0];
                }
                else
                {
                    return switchNameArray[0];
                }
            }
            set
            {
                // value must be one of the labels. For example, 每季度 maps to quarter_1, which gives
                // period quarter and N 1.
                var symbolParts = switchSymbolArray[switchNameArray.IndexOf(value)].Split('_');
                switchPeroid = symbolParts[0];
                switchN = int.Parse(symbolParts[1]);
                NotifyPropertyChanged("SwitchNameString");
                RefreshRule();
            }
        }

        private readonly List<string> switchTradedayArray = new List<string>() { "第一个交易日", "最后一个交易日" };

        private readonly List<int> switchTradedaySymbolArray = new List<int>() { 0, 1 };

        public List<string> SwitchTradedayArray { get { return switchTradedayArray; } }

        public string SwitchTradedayString
        {
            get
            {
                // Any value other than 0 shows as the last-trading-day label.
                if (switchTradeday == 0)
                {
                    return switchTradedayArray[0];
                }
                else
                {
                    return switchTradedayArray[1];
                }
            }
            set
            {
                // Maps the label to 0 or 1 through the parallel symbol list.
                switchTradeday = switchTradedaySymbolArray[switchTradedayArray.IndexOf(value)];
                NotifyPropertyChanged("SwitchTradedayString");
                RefreshRule();
            }
        }

        public string DayN
        {
            get
            {
                return dayN.ToString();
            }
            set
            {
                // Non-numeric or below-1 input becomes 1, and anything over 100 becomes 100. For
                // example, 250 gives 100, and abc or 0 gives 1.
                if (!int.TryParse(value, out dayN))
                {
                    dayN = 1;
                }
                if (dayN < 1)
                {
                    dayN = 1;
                }
                if (dayN > 100)
                {
                    dayN = 100;
                }
                NotifyPropertyChanged("DayN");
                RefreshRule();
            }
        }
        #endregion

        public StrategyTransferPartViewModel()
        {
            switchData = new StrategySwitchData();
            Init();
        }

        public StrategyTransferPartViewModel(int n, int tradeday, string peroid)
        {
            switchData = new StrategySwitchData(tradeday, n, peroid);
            Init();
        }

        private void Init()
        {
            switchPeroid = switchData.Peroid;
            switchN = switchData.N;
            switchTradeday = switchData.Tradeday;
            dayN = switchData.N;

            // A stored period of day selects day mode. In that case dayN and switchN both hold the
            // stored N.
            isByDay = switchPeroid.Equals("day");
        }

        /// <summary>
        /// 更新交易规则
        /// </summary>
        private void RefreshRule()
        {
            // Day mode always writes trading day 0. Period mode turns a leftover day period into
            // week. Loading day with N 5 and then leaving day mode without picking a label writes
            // week with N 5, and SwitchNameString shows the weekly label because day_5 is not in
            // the table.
            if (isByDay)
            {
                switchData.Tradeday = 0;
                switchData.Peroid = "day";
                switchData.N = dayN;
            }
            else
            {
                switchData.Tradeday = switchTradeday;
                switchData.Peroid = "day".Equals(switchPeroid) ? "week" : switchPeroid;
                switchData.N = switchN;
            }
            // Reassigns the same object to raise the SwitchData notification.
            SwitchData = switchData;
        }
    }
}
