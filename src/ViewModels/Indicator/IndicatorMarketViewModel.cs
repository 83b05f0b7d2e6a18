/*
 * Backs the market tab, holding its sort filter options, the current filter selection, a list view
 * model and a detail view model. Selecting an item in the list loads that indicator into the
 * detail pane by id. A refresh from the main view model and a filter change both rebuild the list
 * query from the stored selected indexes, so a refresh keeps the sort the user chose.
 */
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using quant.ViewModels.Indicator.common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace quant.ViewModels.Indicator
{
    class IndicatorMarketViewModel : IndicatorTabViewModel
    {
        public static readonly Guid Token = Guid.NewGuid();
        private List<List<string>> filters;
        private List<int> initSelectedIndexes;
        private IndicatorItemListViewModel marketListViewModel;
        private IndicatorDetailViewModel marketDetailViewModel;

        /// <summary>
        /// True when the user's VipLevel is 2 or higher.
        /// </summary>
        public bool IsVip
        {
            get => User.GetInstance().VipLevel >= 2;
        }

        /// <summary>
        /// Two filter groups; only the position chosen in the second group affects the query.
        /// </summary>
        public List<List<string>> Filters
        {
            get => this.filters;
            set
            {
                this.filters = value;
                this.NotifyPropertyChanged("Filters");
            }
        }

        /// <summary>
        /// Holds one selected index per filter group. It starts at [0, 0] and is replaced by
        /// FilterChangeCmd.
        /// </summary>
        public List<int> InitSelectedIndexes
        {
            get => this.initSelectedIndexes;
            set
            {
                this.initSelectedIndexes = value;
                this.NotifyPropertyChanged("InitSelectedIndexes");
            }
        }

        public IndicatorItemListViewModel MarketListViewModel
        {
            get => this.marketListViewModel;
            set
            {
                this.marketListViewModel = value;
                this.NotifyPropertyChanged("MarketListViewModel");
            }
        }

        public IndicatorDetailViewModel MarketDetailViewModel
        {
            get => this.marketDetailViewModel;
            set
            {
                this.marketDetailViewModel = value;
                this.NotifyPropertyChanged("MarketDetailViewModel");
            }
        }

        public override IndicatorListViewModel ListViewModel
        {
            get => this.MarketListViewModel;
            // The as cast stores null if the value is not an IndicatorItemListViewModel.
            set => this.MarketListViewModel = value as IndicatorItemListViewModel;
        }

        public override IndicatorDetailViewModel DetailViewModel
        {
            get => this.MarketDetailViewModel;
            set => this.MarketDetailViewModel = value;
        }
        public IndicatorMarketViewModel(IndicatorMainViewModel mvm)
        {
            this.filters = new List<List<string>>
            {
                new List<string>
                {
                    "自定义排序"
                },
                new List<string>
                {
                    "最热门", "最新发布"
                }
            };
            this.initSelectedIndexes = new List<int>
            {
                0,
                0
            };
            // With the initial [0, 0], the list first loads with orderby "hot".
            this.marketListViewModel = new IndicatorItemListViewModel("market", this.GetParamsBySelectedIndexes(initSelectedIndexes));
            this.marketDetailViewModel = new IndicatorDetailViewModel(null, "market");
            this.marketListViewModel.OnIndicatorSelected += this.marketDetailViewModel.RefreshIndicatorById;
            // Every tab subscribes to the same event, so the check on vm limits the refresh to
            // this tab.
            mvm.OnRefresh +=
                (vm) =>
                {
                    if (vm == this)
                    {
                        this.marketListViewModel.Refresh(this.GetParamsBySelectedIndexes(initSelectedIndexes));
                        Console.WriteLine("刷新超市");
                    }
                };
        }
        /// <summary>
        /// Declared with new, so a call made through an IndicatorTabViewModel reference runs the
        /// base version instead. This version refreshes without rebuilding the filter parameters.
        /// </summary>
        public new void RefreshIndicatorList()
        {
            if (this.marketListViewModel != null)
            {
                this.marketListViewModel.Refresh();
            }
        }
        /// <summary>
        /// Requires at least two indexes. For example, [0, 1] gives {"fee":"", "orderby":"new"}; a
        /// second index other than 0 or 1 falls back to "hot". The fee key is always written with
        /// an empty value.
        /// </summary>
        private JToken GetParamsBySelectedIndexes(List<int> indexes)
        {
            JObject res = new JObject();
            int firstSelected = indexes[0];
            res["fee"] = "";
            int lastSelected = indexes[1];
            if (lastSelected is 0)
            {
                res["orderby"] = "hot";
            }
            else if (lastSelected is 1)
            {
                res["orderby"] = "new";
            }
            else
            {
                res["orderby"] = "hot";
            }
            return res;
        }
        public ICommand FilterChangeCmd
        {
            get
            {
                // A new command is built on every get. The field is assigned directly, so no
                // InitSelectedIndexes change notification is raised. A null selection would throw
                // in ToList.
                return new RelayCommand<IEnumerable<int>>((selectedIndexes) =>
                {
                    this.initSelectedIndexes = selectedIndexes.ToList();
                    this.marketListViewModel.Refresh(this.GetParamsBySelectedIndexes(initSelectedIndexes));
                });
            }
        }
    }
}
