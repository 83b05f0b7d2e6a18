/*
 * Holds the three detail tabs for one strategy (positions, transactions, and profit and loss).
 * Whenever a tab becomes selected, it reloads that tab's child view model, using the strategy id
 * fixed at construction.
 */
using quant.Utils;
using quant.ViewModels.common;

namespace quant.ViewModels.Strategy
{
    class StrategyDetailTabsViewModel : ViewModelBase
    {
        private IRefreshable parentVM;

        private int selectedTabIndex;
        /// <summary>
        /// Every assignment notifies and reloads, even one that repeats the current index. Index 0
        /// refreshes positions, 1 transactions and 2 profit and loss; any other index only
        /// notifies.
        /// </summary>
        public int SelectedTabIndex
        {
            get
            {
                return this.selectedTabIndex;
            }
            set
            {
                this.selectedTabIndex = value;
                this.NotifyPropertyChanged("SelectedTabIndex");
                switch(this.selectedTabIndex)
                {
                    case 0:
                        this.positionViewModel.RefreshById(this.strategyId);
                        break;
                    case 1:
                        this.transactionViewModel.RefreshById(this.strategyId);
                        break;
                    case 2:
                        this.profitAndLossViewModel.RefreshById(this.strategyId);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Fixed for the object's lifetime; StrategyDetailViewModel builds a new instance on each
        /// successful load instead of changing it.
        /// </summary>
        private string strategyId;

        private StrategyPositionViewModel positionViewModel;
        public StrategyPositionViewModel PositionViewModel
        {
            get
            {
                return this.positionViewModel;
            }
            set
            {
                this.positionViewModel = value;
                NotifyPropertyChanged("PositionViewModel");
            }
        }

        private StrategyTransactionViewModel transactionViewModel;
        public StrategyTransactionViewModel TransactionViewModel
        {
            get
            {
                return this.transactionViewModel;
            }
            set
            {
                this.transactionViewModel = value;
                this.NotifyPropertyChanged("TransactionViewModel");
            }
        }

        private StrategyProfitAndLossViewModel profitAndLossViewModel;
        public StrategyProfitAndLossViewModel ProfitAndLossViewModel
        {
            get
            {
                return this.profitAndLossViewModel;
            }
            set
            {
                this.profitAndLossViewModel = value;
                NotifyPropertyChanged("ProfitAndLossViewModel");
            }
        }

        /// <summary>
        /// Sets the backing field rather than SelectedTabIndex, so construction triggers no
        /// refresh. Each child gets the same id, and only the position view model is created with
        /// true.
        /// </summary>
        public StrategyDetailTabsViewModel(IRefreshable parentVM, string strategyId)
        {
            this.parentVM = parentVM;
            this.selectedTabIndex = 0;
            this.strategyId = strategyId;
            this.positionViewModel = new StrategyPositionViewModel(strategyId, true);
            this.transactionViewModel = new StrategyTransactionViewModel(strategyId, false);
            this.profitAndLossViewModel = new StrategyProfitAndLossViewModel(strategyId, false);
        }
    }
}
