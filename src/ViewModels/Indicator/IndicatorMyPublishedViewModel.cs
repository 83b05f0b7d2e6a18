/*
 * Backs the published tab, using a list view model for "my_published" and a detail view model for
 * the same source. Selecting an item in the list loads it into the detail pane by id. A refresh
 * from the main view model reloads the list, with no filter parameters.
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
    class IndicatorMyPublishedViewModel: IndicatorTabViewModel
    {
        public static readonly Guid Token = Guid.NewGuid();
        private IndicatorItemListViewModel publishedListViewModel;
        private IndicatorDetailViewModel publishedDetailViewModel;

        public IndicatorItemListViewModel PublishedListViewModel
        {
            get => this.publishedListViewModel;
            set
            {
                this.publishedListViewModel = value;
                this.NotifyPropertyChanged("PublishedListViewModel");
            }
        }

        public IndicatorDetailViewModel PublishedDetailViewModel
        {
            get => this.publishedDetailViewModel;
            set
            {
                this.publishedDetailViewModel = value;
                this.NotifyPropertyChanged("PublishedDetailViewModel");
            }
        }
        public override IndicatorListViewModel ListViewModel
        {
            get => this.PublishedListViewModel;
            // The as cast stores null if the value is not an IndicatorItemListViewModel.
            set => this.PublishedListViewModel = value as IndicatorItemListViewModel;
        }
        public override IndicatorDetailViewModel DetailViewModel
        {
            get => this.PublishedDetailViewModel;
            set => this.PublishedDetailViewModel = value;
        }
        public IndicatorMyPublishedViewModel(IndicatorMainViewModel mvm)
        {
            // Only the source name is passed; unlike the market tab, no query parameters are
            // given.
            this.publishedListViewModel = new IndicatorItemListViewModel("my_published");
            this.publishedDetailViewModel = new IndicatorDetailViewModel(null, "my_published");
            this.publishedListViewModel.OnIndicatorSelected += this.publishedDetailViewModel.RefreshIndicatorById;
            // The main view model raises one event for all tabs, so only a call that carries this
            // instance reloads the list.
            mvm.OnRefresh +=
                (vm) =>
                {
                    if (vm == this)
                    {
                        this.publishedListViewModel.Refresh();
                        Console.WriteLine("刷新发布");
                    }
                };
        }
        /// <summary>
        /// Hides the base method with new, so the base version runs when called through an
        /// IndicatorTabViewModel reference.
        /// </summary>
        public new void RefreshIndicatorList()
        {
            if (this.publishedListViewModel != null)
            {
                this.publishedListViewModel.Refresh();
            }
        }
    }
}
