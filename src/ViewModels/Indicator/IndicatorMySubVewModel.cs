/*
 * Backs the subscription tab, pairing a "my_subscribed" list view model with a detail view model
 * for the same source. Selecting an item in the list loads it into the detail pane by id. A
 * refresh from the main view model reloads the list without parameters.
 */
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json.Linq;
using quant.ViewModels.common;
using System;
using System.Windows;
using System.Windows.Media.Animation;
using quant.ViewModels.Indicator.common;
using quant.Models;
using quant.Views.Indicator;

namespace quant.ViewModels.Indicator
{
    class IndicatorMySubVewModel: IndicatorTabViewModel
    {
        public static readonly Guid Token = Guid.NewGuid();
        private IndicatorItemListViewModel subscribedListViewModel;
        private IndicatorDetailViewModel subscribedDetailViewModel;

        public IndicatorItemListViewModel SubscribedListViewModel
        {
            get => this.subscribedListViewModel;
            set
            {
                this.subscribedListViewModel = value;
                this.NotifyPropertyChanged("SubscribedListViewModel");
            }
        }

        public IndicatorDetailViewModel SubscribedDetailViewModel
        {
            get => this.subscribedDetailViewModel;
            set
            {
                this.subscribedDetailViewModel = value;
                this.NotifyPropertyChanged("SubscribedDetailViewModel");
            }
        }

        public override IndicatorListViewModel ListViewModel
        {
            get => this.SubscribedListViewModel;
            // The as cast stores null if the value is not an IndicatorItemListViewModel.
            set => this.SubscribedListViewModel = value as IndicatorItemListViewModel;
        }
        public override IndicatorDetailViewModel DetailViewModel
        {
            get => this.SubscribedDetailViewModel;
            set => this.SubscribedDetailViewModel = value;
        }       
        public IndicatorMySubVewModel(IndicatorMainViewModel mvm)
        {
            this.subscribedListViewModel = new IndicatorItemListViewModel("my_subscribed");
            this.subscribedDetailViewModel = new IndicatorDetailViewModel(null, "my_subscribed");
            // Wires the list to the detail pane, so the detail pane reloads with the selected
            // indicator's id each time a list item is selected.
            this.subscribedListViewModel.OnIndicatorSelected += this.subscribedDetailViewModel.RefreshIndicatorById;
            // All tab view models subscribe to this one event, so the comparison with this keeps
            // other tabs' refreshes from reloading this list.
            mvm.OnRefresh +=
                (vm) =>
                {
                    if (vm == this)
                    {
                        this.subscribedListViewModel.Refresh();
                        Console.WriteLine("刷新订阅");
                    }
                };
        }
        /// <summary>
        /// Declared with new rather than override, so it runs only when called through an
        /// IndicatorMySubVewModel reference.
        /// </summary>
        public new void RefreshIndicatorList()
        {
            if (this.subscribedListViewModel != null)
            {
                this.subscribedListViewModel.Refresh();
            }
        }
    }
}
