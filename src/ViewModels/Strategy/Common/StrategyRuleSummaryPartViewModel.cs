/*
 * Backs one summary block of a strategy: an active flag, a title and an observable list of rows.
 * IsRuleVisible is true only when the list exists and has items. It is re-announced whenever the
 * list is replaced or its contents change through the CollectionChanged handler. Loading and
 * success state come from StateViewModelBase and are set by the constructors.
 */
using quant.ViewModels.common;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace quant.ViewModels.Strategy.Common
{
    sealed class StrategyRuleSummaryPartViewModel : StateViewModelBase
    {
        private bool isActive;
        public bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                isActive = value;
                NotifyPropertyChanged("IsActive");
            }
        }

        private StrategyRuleSummaryTitle title;
        public StrategyRuleSummaryTitle Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                NotifyPropertyChanged("Title");
            }
        }

        public bool IsRuleVisible
        {
            get
            {
                // Example: a null list or an empty list gives false; adding one row raises the
                // notice and gives true.
                return ruleSummaryArray != null && ruleSummaryArray.Count > 0;
            }
        }

        private ObservableCollection<StrategyRuleSummaryPartItem> ruleSummaryArray;
        public ObservableCollection<StrategyRuleSummaryPartItem> RuleSummaryArray
        {
            get
            {
                return ruleSummaryArray;
            }
            // Replacing the list moves the CollectionChanged subscription to the new list, so later
            // adds or removes refresh IsRuleVisible.
            set
            {
                if (ruleSummaryArray != null)
                {
                    ruleSummaryArray.CollectionChanged -= RuleSummaryArray_CollectionChanged;
                }
                ruleSummaryArray = value;
                if (ruleSummaryArray != null)
                {
                    ruleSummaryArray.CollectionChanged += RuleSummaryArray_CollectionChanged;
                }
                NotifyPropertyChanged("IsRuleVisible");
                NotifyPropertyChanged("RuleSummaryArray");
            }
        }

        public StrategyRuleSummaryPartViewModel() : base()
        {
            IsSuccessful = true;
        }

        /// <summary>
        /// Either loading or successful is set, never both, so a block created with true shows as
        /// loading until its state is changed elsewhere.
        /// </summary>
        public StrategyRuleSummaryPartViewModel(bool isLoading) : base()
        {
            if (isLoading)
            {
                IsLoading = true;
            }
            else
            {
                IsSuccessful = true;
            }
        }

        /// <summary>
        /// Expects a non-null list, since it subscribes to it directly, and assigns the fields
        /// without change notices. A later replacement through SetData unsubscribes from this list.
        /// </summary>
        public StrategyRuleSummaryPartViewModel(bool isActive, StrategyRuleSummaryTitle title, ObservableCollection<StrategyRuleSummaryPartItem> ruleSummaryArray) : base()
        {
            this.isActive = isActive;
            this.title = title;
            this.ruleSummaryArray = ruleSummaryArray;
            this.ruleSummaryArray.CollectionChanged += RuleSummaryArray_CollectionChanged;
            IsSuccessful = true;
        }

        /// <summary>
        /// The Set methods go through the property setters, so each one raises its change notice,
        /// and SetData also moves the collection subscription.
        /// </summary>
        public void SetIsActive(bool isActive)
        {
            IsActive = isActive;
        }

        public void SetTitle(StrategyRuleSummaryTitle title)
        {
            Title = title;
        }

        public void SetData(ObservableCollection<StrategyRuleSummaryPartItem> ruleSummaryArray)
        {
            RuleSummaryArray = ruleSummaryArray;
        }

        /// <summary>
        /// Only IsRuleVisible is re-announced; the sender and the change details are not used.
        /// </summary>
        private void RuleSummaryArray_CollectionChanged(object s, NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged("IsRuleVisible");
        }
    }
}
