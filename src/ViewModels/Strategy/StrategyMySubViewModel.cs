/*
 * Drives the user's subscribed strategies page. It pairs a list of type "my_subscribed" with a
 * detail pane, and the list's selection event sends the chosen strategy id to the pane's
 * RefreshById. When the main view model raises a refresh event for this instance, the list reloads
 * with its default parameters.
 */
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using quant.Views.Strategy;
using System;

namespace quant.ViewModels.Strategy
{
    class StrategyMySubViewModel : ViewModelBase
    {
        public static readonly Guid Token = Guid.NewGuid();

        private StrategyItemListViewModel subscribedListViewModel;
        private StrategyDetailViewModel subscribedDetailViewModel;

        public StrategyItemListViewModel SubscribedListViewModel
        {
            get { return subscribedListViewModel; }
            set
            {
                subscribedListViewModel = value;
                NotifyPropertyChanged("SubscribedListViewModel");
            }
        }
        public StrategyDetailViewModel SubscribedDetailViewModel
        {
            get { return subscribedDetailViewModel; }
            set
            {
                subscribedDetailViewModel = value;
                NotifyPropertyChanged("SubscribedDetailViewModel");
            }
        }

        public StrategyMySubViewModel(StrategyMainViewModel mvm)
        {
            subscribedListViewModel = new StrategyItemListViewModel("my_subscribed", null);
            subscribedDetailViewModel = new StrategyDetailViewModel(null);
            // This subscription forwards the selected strategy id to the detail pane, which loads
            // that strategy's details.
            subscribedListViewModel.OnStrategySelected += subscribedDetailViewModel.RefreshById;
            mvm.OnRefresh += delegate (ViewModelBase vm)
            {
                if (vm == this)
                {
                    subscribedListViewModel.Refresh();
                }
            };
        }

        public void RefreshStrategyList()
        {
            
        }
    }
}
