/*
 * Base for the parts of a strategy rule editor, adding an IsActive flag that raises a change
 * notice when set.
 */
namespace quant.ViewModels.Strategy.Common {
    using quant.ViewModels.common;

    class StrategyRulePartViewModel : ListenPropertyViewModel {
        private bool isActive;

        public bool IsActive {
            get {
                return isActive;
            }
            set {
                isActive = value;
                NotifyPropertyChanged("IsActive");
            }
        }
    }
}
