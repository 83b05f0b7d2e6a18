/*
 * Drives the strategy market page. It owns the two filter rows, a strategy list and a detail pane.
 * Selecting a strategy in the list forwards its id to the detail pane's RefreshById. A filter
 * change, or a refresh event from the main view model aimed at this instance, rebuilds the query
 * parameters from the current pair of selected indexes and reloads the list.
 */
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace quant.ViewModels.Strategy
{
    class StrategyMarketViewModel : ViewModelBase
    {
        /// <summary>
        /// Row 0 holds the strategy type choices and row 1 the sort choices. Their positions must
        /// match the index mapping in GetParamsBySelectedIndexes.
        /// </summary>
        private List<List<string>> filters;
        /// <summary>
        /// Current selection, one index per filter row. FilterChangeCmd replaces it without raising
        /// a notification, so the main view model's refresh reuses the latest filter.
        /// </summary>
        private List<int> initSelectedIndexes;
        private StrategyItemListViewModel marketListViewModel;
        private StrategyDetailViewModel marketDetailViewModel;

        public bool IsVip
        {
            get { return User.GetInstance().VipLevel >= 2; }
        }

        public List<List<string>> Filters
        {
            get { return filters; }
            set
            {
                filters = value;
                NotifyPropertyChanged("Filters");
            }
        }
        public List<int> InitSelectedIndexes
        {
            get { return initSelectedIndexes; }
            set
            {
                initSelectedIndexes = value;
                NotifyPropertyChanged("InitSelectedIndexes");
            }
        }
        public StrategyItemListViewModel MarketListViewModel
        {
            get { return marketListViewModel; }
            set
            {
                marketListViewModel = value;
                NotifyPropertyChanged("MarketListViewModel");
            }
        }
        public StrategyDetailViewModel MarketDetailViewModel
        {
            get { return marketDetailViewModel; }
            set
            {
                marketDetailViewModel = value;
                NotifyPropertyChanged("MarketDetailViewModel");
            }
        }

        public StrategyMarketViewModel(StrategyMainViewModel mvm)
        {
            filters = new List<List<string>>
            {
                new List<string>{"全部策略", "信号策略", "定期调仓策略", "小市值策略"},
                new List<string>{"智能排序", "年化收益", "近1年收益", "近90天收益", "近30天收益", "最大回撤", "交易胜率"}
            };
            // Starting at {0, 0} produces strategy_type "" and orderby "auto".
            initSelectedIndexes = new List<int>{0, 0};
            marketListViewModel = new StrategyItemListViewModel("market", GetParamsBySelectedIndexes(initSelectedIndexes));
            marketDetailViewModel = new StrategyDetailViewModel(null);
            marketListViewModel.OnStrategySelected += marketDetailViewModel.RefreshById;
            // The main view model raises this event for whichever page is refreshing, so the
            // handler ignores events meant for other view models.
            mvm.OnRefresh += delegate (ViewModelBase vm)
            {
                if(vm == this)
                {
                    System.Console.WriteLine("刷新排行榜！");
                    marketListViewModel.Refresh(GetParamsBySelectedIndexes(initSelectedIndexes));
                }
            };
        }

        public void RefreshStrategyList()
        {

        }

        /// <summary>
        /// Maps the selected indexes onto request parameters. indexes must hold at least two
        /// entries. Type index 1, 2 or 3 gives signal, round or smallcap, and anything else gives
        /// "". Sort indexes 1 to 6 give a sort key, and anything else gives "auto". For example,
        /// {2, 3} gives strategy_type "round" and orderby "returns_90d". The remaining filter keys
        /// are always sent with the same fixed values.
        /// </summary>
        private JToken GetParamsBySelectedIndexes(List<int> indexes)
        {
            return new JObject
            {
                {"max_drawdown", "lt30,30to50,gt50" },
                {"orders_per_week", "lt1,1to5,gt5" },
                {"position", "lt3,3to5,gt5" },
                {"overfit_risk", "25,50,75,100"},
                {"fee", ""},
                {"strategy_type", indexes[0] == 1 ? "signal" : (indexes[0] == 2 ? "round" : (indexes[0] == 3 ? "smallcap" : ""))},
                {"orderby", indexes[1] == 1 ? "returns_annual" : (indexes[1] == 2 ? "returns_1y" : (indexes[1] == 3 ? "returns_90d" : (indexes[1] == 4 ? "returns_30d" : (indexes[1] == 5 ? "max_drawdown" : (indexes[1] == 6 ? "win_rate" : "auto")))))},
            };
        }

        public ICommand FilterChangeCmd
        {
            get
            {
                // A new command is created on every get. Each one copies the incoming selection
                // before building the parameters.
                return new RelayCommand<IEnumerable<int>>(selectedIndexes =>
                {
                    initSelectedIndexes = selectedIndexes.ToList();
                    marketListViewModel.Refresh(GetParamsBySelectedIndexes(initSelectedIndexes));
                });
            }
        }
    }
}
