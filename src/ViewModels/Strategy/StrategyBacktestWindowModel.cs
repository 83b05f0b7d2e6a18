/*
 * View model for the backtest window, which holds a prompt view model and a strategy detail view
 * model. Given an id, it loads the details straight away. Given a strategy JSON, it first saves
 * the strategy, takes the id from the reply, and then loads the details. The detail area becomes
 * visible once an id is known.
 */
using MvvmDialogs;
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using quant.ViewModels.common;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace quant.ViewModels.Strategy
{
    class StrategyBacktestWindowModel : ViewModelBase, MvvmDialogs.IModalDialogViewModel, INotifyPropertyChanged
    {
        public bool? DialogResult => true;
        private PromptViewModel pVM;
        public PromptViewModel PVM => pVM;
        private StrategyDetailViewModel detailVM;
        public StrategyDetailViewModel DetailVM => detailVM;
        private string strategyId;
        private string title;
        public string Title
        {
            get => title;
            set
            {
                title = value;
                NotifyPropertyChanged("Title");
            }
        }
        /// <summary>
        /// Stays false until an id is known. After a save, it is notified 100 units later through
        /// TimerHelper.
        /// </summary>
        public bool IsDetailVisible => !String.IsNullOrEmpty(strategyId);
        public StrategyBacktestWindowModel(string strategyId)
        {
            Init();
            this.strategyId = strategyId;
            RefreshAll(null);
        }
        /// <summary>
        /// This path never sets strategyId, so RefreshAll always saves the strategy first.
        /// </summary>
        public StrategyBacktestWindowModel(JToken strategy)
        {
            Init();
            RefreshAll(strategy);
        }

        private void Init()
        {
            title = "历史回溯";
            pVM = new PromptViewModel();
            detailVM = new StrategyDetailViewModel(null);
        }
        private void RefreshAll(JToken strategy = null)
        {
            if (String.IsNullOrEmpty(strategyId)) //新建得回测，需要先保存策略
            {
                // A duration of Int32.MaxValue keeps the loading prompt up until CloseToast or the
                // alert replaces it.
                pVM.ShowLoading("回溯提交中", Int32.MaxValue);
                StrategyModel.SaveStrategy(strategy, true).Then
                (
                    (data) => //Lambda
                    {
                        // The id comes from data["strategy"]["id"], and concatenating with an
                        // empty string turns it into text.
                        strategyId = data["strategy"]["id"] + "";
                        pVM.CloseToast();
                        RefreshUI();
                        TimerHelper.SetTimeout(() => { NotifyPropertyChanged("IsDetailVisible"); }, 100);
                    },
                    (error) => //Lambda
                    {
                        pVM.ShowAlert("回溯失败", error, new List<string> { "知道了" });
                    }
                );
            }
            else
            {
                RefreshUI();
            }

        }
        private void RefreshUI()
        {
            detailVM.RefreshById(strategyId);
        }
    }
}
