/*
 * Holds the editable name and description of a strategy on top of the active flag from
 * StrategyRulePartViewModel, and raises a change notice on each set.
 */
namespace quant.ViewModels.Strategy.Common
{
    class StrategyNamePartViewModel : StrategyRulePartViewModel
    {
        private string name;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                NotifyPropertyChanged("Name");
            }
        }

        private string description;
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
                NotifyPropertyChanged("Description");
            }
        }
    }
}
