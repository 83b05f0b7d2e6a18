/*
 * Backs the stock-selection rule panel of a strategy editor by pairing an indicator library with
 * an editable set of indicator groups, so that clicking an indicator in the library adds a cell to
 * the groups. It also holds the selection's sort key, its sort direction and how many stocks to
 * pick. It translates between the display names bound in the UI and the raw key and boolean that
 * GetSortData and GetSelectionCount return. Rule edits inside the groups are re-raised through
 * OnRuleChanged, and the groups are blurred whenever the panel's IsActive turns false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using quant.ViewModels.common;
using quant.ViewModels.Strategy.Common;

namespace quant.ViewModels.Strategy.Round
{
    class StrategyChoicePartViewModel : StrategyRulePartViewModel, IMessageReciever
    {
        private StrategyIndicatorLibViewModel indicatorLibViewModel;
        /// <summary>
        /// Owns the editable rule groups; GetRule, SetFunctionArrays and incoming messages are all
        /// delegated to it.
        /// </summary>
        private StrategyIndicatorGroupsPartViewModel choiceIndicatorGroupsVM;

        /// <summary>
        /// Sort key taken from sortTypeArray; it is stored raw from the constructor and replaced
        /// only through the SortTypeName setter.
        /// </summary>
        private string sortType;
        private bool isAscending;
        /// <summary>
        /// Kept as an int but exposed as a string so a text box can bind to it; the setter keeps it
        /// within 1 to 50.
        /// </summary>
        private int selectionCount;

        // interface
        public StrategyIndicatorLibViewModel IndicatorLibViewModel
        {
            get { return indicatorLibViewModel; }
            set
            {
                indicatorLibViewModel = value;
                this.NotifyPropertyChanged("IndicatorLibViewModel");
            }
        }

        public StrategyIndicatorGroupsPartViewModel ChoiceIndicatorGroupsVM
        {
            get { return choiceIndicatorGroupsVM; }
            set
            {
                choiceIndicatorGroupsVM = value;
                this.NotifyPropertyChanged("ChoiceIndicatorGroupsVM");
            }
        }

        // Sorting Type
        private static List<string> sortTypeNameArray = new List<string>() { "市盈率", "市净率", "总市值", "流通市值", "总股本", "流通股本", "股票价格", "换手率" };
        /// <summary>
        /// Parallel to the display-name list: the name at index i maps to the key at the same
        /// index, so the second name pairs with "pb".
        /// </summary>
        private static List<string> sortTypeArray = new List<string>() { "pe", "pb", "total_cap", "outstanding_cap", "total_shares", "outstanding_shares", "price", "turnover" };

        private static List<string> sortRuleNameArray = new List<string>() { "从低到高", "从高到低" };
        /// <summary>
        /// true sits at index 0 and pairs with the first rule display name, meaning ascending;
        /// false pairs with the second.
        /// </summary>
        private static List<bool> sortRuleArray = new List<bool>() { true, false };

        public List<string> SortTypeNameArray
        {
            get { return sortTypeNameArray; }
        }

        public List<string> SortRuleNameArray
        {
            get { return sortRuleNameArray; }
        }

        public string SortTypeName
        {
            // Finds the key's index and returns the display name at that index; a sortType absent
            // from sortTypeArray gives -1 and the list indexer throws ArgumentOutOfRangeException.
            get { return sortTypeNameArray[sortTypeArray.IndexOf(sortType)]; }
            set
            {
                // Reverse lookup: the third display name has index 2, so sortType becomes
                // "total_cap"; a name not in the list gives -1 and the indexer throws.
                sortType = sortTypeArray[sortTypeNameArray.IndexOf(value)];
                this.NotifyPropertyChanged("SortTypeName");
            }
        }

        public string SortRule
        {
            get { return sortRuleNameArray[sortRuleArray.IndexOf(isAscending)]; }
            set
            {
                isAscending = sortRuleArray[sortRuleNameArray.IndexOf(value)];
                this.NotifyPropertyChanged("SortRule");
            }
        }

        public string SelectionCount
        {
            get { return selectionCount.ToString(); }
            set
            {
                // validate value
                if (!int.TryParse(value, out selectionCount))
                {
                    // TryParse writes 0 into selectionCount when parsing fails, so text such as
                    // "abc" ends up stored as 1.
                    selectionCount = 1;
                }

                if (selectionCount < 1)
                {
                    selectionCount = 1;
                }

                // Upper clamp: "120" parses to 120 and is stored as 50, while "0" or "-3" were
                // already raised to 1 above.
                if (selectionCount > 50)
                {
                    selectionCount = 50;
                }

                // Raised even when the value was clamped, so a bound text box redraws with the
                // corrected number.
                this.NotifyPropertyChanged("SelectionCount");
            }
        }

        // event
        public delegate void RuleChangeEvent(object sender, StrategyRuleChangedEventArgs e);
        public event RuleChangeEvent OnRuleChanged;

        /// <summary>
        /// The sort and count arguments are stored as given, without the 1 to 50 clamp that the
        /// SelectionCount setter applies.
        /// </summary>
        public StrategyChoicePartViewModel(ObservableCollection<ObservableCollection<IndicatorFunction>> funcArrays, bool isLimited, string sortType, bool isAscending, int selectionCount)
        {
            this.sortType = sortType;
            this.isAscending = isAscending;
            this.selectionCount = selectionCount;

            indicatorLibViewModel = new StrategyIndicatorLibViewModel("choice", isLimited);

            // Only functions passing IndicatorFunction.CheckIsBuySellIndicator are offered to
            // these groups, the same filter the buy and sell panels use.
            choiceIndicatorGroupsVM = new StrategyIndicatorGroupsPartViewModel("选股规则", funcArrays, IndicatorFunction.CheckIsBuySellIndicator);
            choiceIndicatorGroupsVM.RuleChanged += OnInnerRuleChanged;

            // indicator click event handle
            indicatorLibViewModel.OnIndicatorClicked += (func) =>
            {
                choiceIndicatorGroupsVM.AddCell(func);
            };

            // active change event handle
            this.PropertyChangedByKey += (key, value) =>
            {
                // Only deactivation triggers the blur; the cast expects IsActive to carry a bool
                // value.
                if (key.Equals("IsActive") && !(bool)value)
                {
                    choiceIndicatorGroupsVM.Blur();
                }
            };
        }

        // command
        public ICommand AddRuleCmd
        {
            // Each read builds a new RelayCommand bound to the same groups view model.
            get { return new RelayCommand(() => choiceIndicatorGroupsVM.AddGroup()); }
        }

        // handle event
        private void OnInnerRuleChanged(object sender, StrategyRuleChangedEventArgs e)
        {
            if (OnRuleChanged != null)
            {
                // Sender and arguments pass through unchanged, so subscribers see the groups view
                // model as the sender rather than this panel.
                OnRuleChanged(sender, e);
            }
        }

        // public function
        public JToken GetRule()
        {
            return choiceIndicatorGroupsVM.GetRule();
        }

        public StrategySortData GetSortData()
        {
            return new StrategySortData(sortType, isAscending);
        }

        public int GetSelectionCount()
        {
            // Returns the raw int, which lies outside 1 to 50 only if the constructor received
            // such a value and the setter was never used.
            return selectionCount;
        }

        public void SetFunctionArrays(ObservableCollection<ObservableCollection<IndicatorFunction>> funcArrays)
        {
            choiceIndicatorGroupsVM.SetFunctionArrays(funcArrays);
        }

        public void OnRecieveMessageByKey(string key)
        {
            // pass the message to inner indicator libs
            choiceIndicatorGroupsVM.OnRecieveMessageByKey(key);
        }
    }
}
