/*
 * Shows one published indicator as three child view models (header, content section and test
 * cases) and tracks loading through the inherited IsIdle, IsLoading, IsSuccessful and IsFailed
 * flags. The constructor builds the children from the data it is given, and RefreshIndicatorById
 * fetches the indicator by id and rebuilds all three from the result. A failed fetch remembers its
 * id so RefreshIndicatorCmd can retry it.
 */
using quant.Models;
using quant.Utils;
using System.Windows.Input;

namespace quant.ViewModels.Indicator
{
    class IndicatorDetailViewModel : ViewModels.common.StateViewModelBase
    {
        /// <summary>
        /// The list type the indicator came from; only "my_published" makes the content section
        /// show the review state.
        /// </summary>
        private string type;
        private IndicatorHeaderViewModel headerViewModel;
        private IndicatorContentViewModel contentViewModel;
        private IndicatorTestCasesViewModel testCasesViewModel;
        private IndicatorData indicator;
        /// <summary>
        /// Id of the last failed fetch, read by RefreshIndicatorCmd; null until a fetch fails.
        /// </summary>
        private string erroIndicatorId;
        private string errorMessage;
        public IndicatorHeaderViewModel HeaderViewModel
        {
            get
            {
                return headerViewModel;
            }
            set
            {
                headerViewModel = value;
                NotifyPropertyChanged("HeaderViewModel");
            }
        }
        public IndicatorContentViewModel ContentViewModel
        {
            get
            {
                return contentViewModel;
            }
            set
            {
                contentViewModel = value;
                NotifyPropertyChanged("ContentViewModel");
            }
        }
        public IndicatorTestCasesViewModel TestCasesViewModel
        {
            get
            {
                return testCasesViewModel;
            }
            set
            {
                testCasesViewModel = value;
                NotifyPropertyChanged("TestCasesViewModel");
            }
        }
        public IndicatorData Indicator
        {
            get
            {
                return indicator;
            }
            set
            {
                indicator = value;
                NotifyPropertyChanged("Indicator");
            }
        }

        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                errorMessage = value;
                NotifyPropertyChanged("ErrorMessage");
            }
        }

        public IndicatorDetailViewModel(IndicatorData indicator, string type)
        {
            this.indicator = indicator ?? new IndicatorData();
            this.type = type;
            HeaderViewModel = new IndicatorHeaderViewModel(indicator);
            ContentViewModel = new IndicatorContentViewModel(indicator, "my_published".Equals(type));
            TestCasesViewModel = new IndicatorTestCasesViewModel(indicator);
        }

        public void Refresh()
        {
            // Skips the fetch when the id is 0, so an indicator without an id leaves the state
            // flags untouched.
            if (indicator != null && indicator.IndicatorID != 0)
            {
                RefreshIndicatorById(indicator.IndicatorID.ToString());
            }
        }

        public void RefreshIndicatorById(string id)
        {
            // A null or empty id clears the indicator and returns to idle without calling
            // IndicatorModel; a retry takes this path when no fetch has failed yet.
            if (string.IsNullOrEmpty(id))
            {
                Indicator = null;
                IsIdle = true;
                return;
            }
            IsLoading = true;
            IndicatorModel.GetPublishedIndicatorById(id, (indicator) =>
            {
                this.Indicator = indicator;
                // New child view models are assigned rather than updated, so each setter raises a
                // change notification and the bound sections rebind to the fetched data.
                HeaderViewModel = new IndicatorHeaderViewModel(indicator);
                ContentViewModel = new IndicatorContentViewModel(indicator, "my_published".Equals(type));
                TestCasesViewModel = new IndicatorTestCasesViewModel(indicator);
                // The success flag is raised 500 ms later and the failure flag 300 ms later, while
                // the data and ErrorMessage are set at once.
                TimerHelper.SetTimeout(() =>
                  {
                      IsSuccessful = true;
                  }, 500);
            }, (error) =>
            {
                erroIndicatorId = id;
                this.Indicator = null;
                ErrorMessage = error;
                TimerHelper.SetTimeout(() =>
                {
                    IsFailed = true;
                }, 300);
            });
        }
        public ICommand RefreshIndicatorCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    RefreshIndicatorById(erroIndicatorId);
                });
            }
        }
    }
}
