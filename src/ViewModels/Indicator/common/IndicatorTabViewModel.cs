/*
 * Abstract base for an indicator tab, which subclasses supply with a list view model and a detail
 * view model.
 */
using GalaSoft.MvvmLight;

namespace quant.ViewModels.Indicator.common
{
    abstract class IndicatorTabViewModel : ViewModelBase
    {
        protected IndicatorTabViewModel()
        {
        }

        public abstract IndicatorListViewModel ListViewModel { get; set; }
        public abstract IndicatorDetailViewModel DetailViewModel { get; set; }
    }
}
