/*
 * Holds a strategy and the view model that created it, and exposes that parent. Every abstract
 * member it overrides either returns null or returns at once, so it builds no strategy, reports no
 * rule and ignores both messages and naming.
 */
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using quant.ViewModels.common;

namespace quant.ViewModels.Strategy
{
    class StrategySmallcapTypeViewModel : StrategyViewModelBase
    {
        private ViewModelBase parentVM;
        private StrategyData strategy;

        public ViewModelBase ParentVM
        {
            get { return parentVM; }
        }

        /// <summary>
        /// Both references are stored as passed, with no checks.
        /// </summary>
        public StrategySmallcapTypeViewModel(StrategyData strategy, ViewModelBase parentVM)
        {
            this.parentVM = parentVM;
            this.strategy = strategy;
        }

        public override StrategyData GenerateStrategy()
        {
            return null;
        }

        public override JToken GetRule()
        {
            return null;
        }

        public override void OnRecieveMessageByKey(string key)
        {
            return;
        }

        public override void SetNameAndDescription(string name, string description)
        {
            return;
        }
    }
}
