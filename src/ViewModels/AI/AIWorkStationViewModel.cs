/*
 * Holds a single selection flag for the AI workstation view and raises a change notification under
 * the property's name whenever it is set.
 */
using quant.Utils;

namespace quant.ViewModels.AI
{
    class AIWorkStationViewModel : ViewModelBase
    {

        private bool isWorkStationSelected;
        public bool IsWorkStationSelected
        {
            get
            {
                return isWorkStationSelected;
            }
            set
            {
                isWorkStationSelected = value;
                NotifyPropertyChanged("IsWorkStationSelected");
            }
        }

        public AIWorkStationViewModel()
        {

        }
    }
}
