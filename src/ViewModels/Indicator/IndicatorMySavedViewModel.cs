/*
 * Backs the saved tab, which uses IndicatorSavedItemListViewModel rather than the item list type
 * used by the other tabs. Selecting an item in the list loads it into the "my_saved" detail pane
 * by id. A refresh from the main view model reloads the list.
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
    class IndicatorMySavedViewModel: IndicatorTabViewModel
    {
        public static readonly Guid Token = Guid.NewGuid();
        private IndicatorSavedItemListViewModel savedListViewModel;
        private IndicatorDetailViewModel savedDetailViewModel;

        public IndicatorSavedItemListViewModel SavedListViewModel
        {
            get => this.savedListViewModel;
            set
            {
                this.savedListViewModel = value;
                this.NotifyPropertyChanged("SavedListViewModel");
            }
        }

        public IndicatorDetailViewModel SavedDetailViewModel
        {
            get => this.savedDetailViewModel;
            set
            {
                this.savedDetailViewModel = value;
                this.NotifyPropertyChanged("SavedDetailViewModel");
            }
        }

        public override IndicatorListViewModel ListViewModel
        {
            get => this.SavedListViewModel;
            // The as cast stores null unless the value is an IndicatorSavedItemListViewModel.
            set => this.SavedListViewModel = value as IndicatorSavedItemListViewModel;
        }
        public override IndicatorDetailViewModel DetailViewModel
        {
            get => this.SavedDetailViewModel;
            set => this.SavedDetailViewModel = value;
        }       
        public IndicatorMySavedViewModel(IndicatorMainViewModel mvm)
        {
            // The saved list view model takes no source name, unlike the other tabs' lists.
            this.savedListViewModel = new IndicatorSavedItemListViewModel();
            this.savedDetailViewModel = new IndicatorDetailViewModel(null, "my_saved");
            this.savedListViewModel.OnIndicatorSelected += this.savedDetailViewModel.RefreshIndicatorById;
            // The handler is shared across tabs, so it acts only when the event carries this
            // instance.
            mvm.OnRefresh +=
                (vm) =>
                {
                    if (vm == this)
                    {
                        this.savedListViewModel.Refresh();
                        Console.WriteLine("刷新订阅");
                    }
                };
        }
        /// <summary>
        /// Hides the base method with new, so calls through an IndicatorTabViewModel reference do
        /// not reach this version.
        /// </summary>
        public new void RefreshIndicatorList()
        {
            if (this.savedListViewModel != null)
            {
                this.savedListViewModel.Refresh();
            }
        }
    }
}
