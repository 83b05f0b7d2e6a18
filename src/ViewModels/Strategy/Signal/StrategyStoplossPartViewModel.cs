/*
 * Drives the stop-loss and take-profit panel, where an indicator library keyed "stoploss" feeds
 * clicked indicators as cells into an editable set of rule groups. Those groups accept only
 * functions passing CheckIsStoplossIndicator, unlike the buy and sell panels. Rule changes are
 * re-raised through OnRuleChanged, and the groups are blurred once IsActive turns false. GetRule,
 * SetFunctionArrays and keyed messages are handed straight to the groups.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using quant.ViewModels.common;
using quant.ViewModels.Strategy.Common;

namespace quant.ViewModels.Strategy.Signal
{
    class StrategyStoplossPartViewModel : StrategyRulePartViewModel, IMessageReciever
    {
        private StrategyIndicatorLibViewModel indicatorLibViewModel;
        /// <summary>
        /// Holds the stop-loss rules; all rule queries, updates and messages on this panel are
        /// delegated to it.
        /// </summary>
        private StrategyIndicatorGroupsPartViewModel stoplossIndicatorGroupsVM;

        public StrategyIndicatorLibViewModel IndicatorLibViewModel
        {
            get { return indicatorLibViewModel; }
            set
            {
                indicatorLibViewModel = value;
                this.NotifyPropertyChanged("IndicatorLibViewModel");
            }
        }
        public StrategyIndicatorGroupsPartViewModel StoplossIndicatorGroupsVM
        {
            get { return stoplossIndicatorGroupsVM; }
            set
            {
                stoplossIndicatorGroupsVM = value;
                this.NotifyPropertyChanged("StoplossIndicatorGroupsVM");
            }
        }

        // event
        public delegate void RuleChangeEvent(object sender, StrategyRuleChangedEventArgs e);
        /// <summary>
        /// Subscribers receive the inner groups view model as sender, through OnInnerRuleChanged.
        /// </summary>
        public event RuleChangeEvent OnRuleChanged;

        public StrategyStoplossPartViewModel(ObservableCollection<ObservableCollection<IndicatorFunction>> funcArrays, bool isLimited)
        {
            indicatorLibViewModel = new StrategyIndicatorLibViewModel("stoploss", isLimited);

            // This is the only panel here that filters with CheckIsStoplossIndicator instead of
            // CheckIsBuySellIndicator.
            stoplossIndicatorGroupsVM = new StrategyIndicatorGroupsPartViewModel("止盈止损", funcArrays, IndicatorFunction.CheckIsStoplossIndicator);
            stoplossIndicatorGroupsVM.RuleChanged += OnInnerRuleChanged;

            // indicator click event handle
            indicatorLibViewModel.OnIndicatorClicked += (func) =>
            {
                // Clicking a library indicator appends it as a cell in these groups.
                stoplossIndicatorGroupsVM.AddCell(func);
            };

            // active change event handle
            this.PropertyChangedByKey += (key, value) =>
            {
                // Deactivating the panel blurs the groups; other keys and true values are ignored.
                if (key.Equals("IsActive") && !(bool)value)
                {
                    stoplossIndicatorGroupsVM.Blur();
                }
            };
        }

        // command
        public ICommand AddRuleCmd
        {
            // A new RelayCommand on each read, adding a group to the stop-loss rules.
            get { return new RelayCommand(() => stoplossIndicatorGroupsVM.AddGroup()); }
        }

        // handle event
        private void OnInnerRuleChanged(object sender, StrategyRuleChangedEventArgs e)
        {
            if (OnRuleChanged != null)
            {
                // Forwards the event unchanged, keeping the inner sender.
                OnRuleChanged(sender, e);
            }
        }

        // public function
        public JToken GetRule()
        {
            return stoplossIndicatorGroupsVM.GetRule();
        }

        public void SetFunctionArrays(ObservableCollection<ObservableCollection<IndicatorFunction>> funcArrays)
        {
            // New function arrays replace what the groups offer; the library view model is not
            // touched.
            stoplossIndicatorGroupsVM.SetFunctionArrays(funcArrays);
        }

        public void OnRecieveMessageByKey(string key)
        {
            // pass the message to inner indicator libs
            stoplossIndicatorGroupsVM.OnRecieveMessageByKey(key);
        }
    }
}
