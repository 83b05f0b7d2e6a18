/*
 * Drives the user's published strategies page. It pairs a list of type "my_published", created
 * with no query parameters, with a detail pane that the list's selection event refreshes. When the
 * main view model raises a refresh event for this instance, the list reloads with its default
 * parameters.
 */
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using System;
using System.Windows;

using System.Windows.Controls;
using quant.Views.Strategy;

namespace quant.ViewModels.Strategy
{
    class StrategyMyPublishedViewModel : ViewModelBase
    {
        public static readonly Guid Token = Guid.NewGuid();

        private StrategyItemListViewModel publishedListViewModel;
        private StrategyDetailViewModel publishedDetailViewModel;

        public StrategyItemListViewModel PublishedListViewModel
        {
            get { return publishedListViewModel; }
            set
            {
                publishedListViewModel = value;
                NotifyPropertyChanged("PublishedListViewModel");
            }
        }
        public StrategyDetailViewModel PublishedDetailViewModel
        {
            get { return publishedDetailViewModel; }
            set
            {
                publishedDetailViewModel = value;
                NotifyPropertyChanged("PublishedDetailViewModel");
            }
        }

        public StrategyMyPublishedViewModel(StrategyMainViewModel mvm)
        {
            publishedListViewModel = new StrategyItemListViewModel("my_published", null);
            publishedDetailViewModel = new StrategyDetailViewModel(null);
            // This subscription is what ties list selection to the detail pane. Without it, the
            // detail pane would stay empty.
            publishedListViewModel.OnStrategySelected += publishedDetailViewModel.RefreshById;
            // The handler only reacts when this instance is the one being refreshed.
            mvm.OnRefresh += delegate (ViewModelBase vm)
            {
                if (vm == this)
                {
                    System.Console.WriteLine("刷新发布策略！");
                    publishedListViewModel.Refresh();
                }
            };
        }

        public void RefreshStrategyList()
        {
            
        }
    }
}
