/*
 * Drives the sell-rule panel of a signal strategy, with an indicator library keyed "sell" whose
 * clicked indicators are appended as cells to an editable set of rule groups. Rule edits in the
 * groups are forwarded through OnRuleChanged, and the groups are blurred when the panel's IsActive
 * turns false. Unlike the buy panel it keeps no sort or selection settings; GetRule,
 * SetFunctionArrays and messages go straight to the groups.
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
    class StrategySellPartViewModel : StrategyRulePartViewModel, IMessageReciever
    {
        private StrategyIndicatorLibViewModel indicatorLibViewModel;
        /// <summary>
        /// Holds the sell rules; every rule query and update on this panel is delegated to it.
        /// </summary>
        private StrategyIndicatorGroupsPartViewModel sellIndicatorGroupsVM;

        public StrategyIndicatorLibViewModel IndicatorLibViewModel
        {
            get { return indicatorLibViewModel; }
            set
            {
                indicatorLibViewModel = value;
                this.NotifyPropertyChanged("IndicatorLibViewModel");
            }
        }

        public StrategyIndicatorGroupsPartViewModel SellIndicatorGroupsVM
        {
            get { return sellIndicatorGroupsVM; }
            set
            {
                sellIndicatorGroupsVM = value;
                this.NotifyPropertyChanged("SellIndicatorGroupsVM");
            }
        }

        // event
        public delegate void RuleChangeEvent(object sender, StrategyRuleChangedEventArgs e);
        /// <summary>
        /// Raised with the inner groups view model as sender whenever its RuleChanged fires.
        /// </summary>
        public event RuleChangeEvent OnRuleChanged;

        public StrategySellPartViewModel(ObservableCollection<ObservableCollection<IndicatorFunction>> funcArrays, bool isLimited)
        {
            indicatorLibViewModel = new StrategyIndicatorLibViewModel("sell", isLimited);

            // Sell groups use CheckIsBuySellIndicator, the same filter as the buy panel, while the
            // stop-loss panel uses a different one.
            sellIndicatorGroupsVM = new StrategyIndicatorGroupsPartViewModel("卖出规则", funcArrays, IndicatorFunction.CheckIsBuySellIndicator);
            sellIndicatorGroupsVM.RuleChanged += OnInnerRuleChanged;

            // indicator click event handle
            indicatorLibViewModel.OnIndicatorClicked += (func) =>
            {
                // Clicked library indicators go into the sell groups through AddCell.
                sellIndicatorGroupsVM.AddCell(func);
            };

            // active change event handle
            this.PropertyChangedByKey += (key, value) =>
            {
                // Reacts only when IsActive changes to false; the value is cast to bool.
                if(key.Equals("IsActive") && !(bool)value)
                {
                    sellIndicatorGroupsVM.Blur();
                }
            };
        }

        // command
        public ICommand AddRuleCmd
        {
            // Each read returns a new RelayCommand that adds a group.
            get { return new RelayCommand(() => sellIndicatorGroupsVM.AddGroup()); }
        }

        // handle event
        private void OnInnerRuleChanged(object sender, StrategyRuleChangedEventArgs e)
        {
            if (OnRuleChanged != null)
            {
                // The original sender is passed on, not this panel.
                OnRuleChanged(sender, e);
            }
        }

        // public function
        public JToken GetRule()
        {
            // The groups view model produces the JSON rule; this panel adds nothing to it.
            return sellIndicatorGroupsVM.GetRule();
        }

        public void SetFunctionArrays(ObservableCollection<ObservableCollection<IndicatorFunction>> funcArrays)
        {
            sellIndicatorGroupsVM.SetFunctionArrays(funcArrays);
        }

        public void OnRecieveMessageByKey(string key)
        {
            // pass the message to inner indicator libs
            sellIndicatorGroupsVM.OnRecieveMessageByKey(key);
        }
    }
}
