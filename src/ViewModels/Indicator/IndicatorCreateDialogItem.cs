/*
 * Holds one selectable option for the create dialog: a Key that identifies it, a display Name, two
 * description texts, and IsSelected and IsEnabled flags. Every setter stores the value and raises
 * a change notification with the property's name so bound views update. The parameterized
 * constructor writes the fields directly and so raises no notifications, which suits items built
 * before they are bound.
 */
namespace quant.ViewModels.Indicator
{
    class IndicatorCreateDialogItem : ViewModelBase
    {
        private string key;
        private string name;
        private string description;
        private string description2;
        private bool isSelected;
        private bool isEnabled;

        public string Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
                NotifyPropertyChanged("Key");
            }
        }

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

        public string Description2
        {
            get
            {
                return description2;
            }
            set
            {
                description2 = value;
                NotifyPropertyChanged("Description2");
            }
        }

        /// <summary>
        /// IsSelected and IsEnabled are plain flags here; the dialog model is what refuses to
        /// select an item whose IsEnabled is false.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
                NotifyPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Leaves every string null and both flags false.
        /// </summary>
        public IndicatorCreateDialogItem()
        {

        }

        public IndicatorCreateDialogItem(string key, string name, string description, string description2, bool isSelected, bool isEnabled)
        {
            this.key = key;
            this.name = name;
            this.description = description;
            this.description2 = description2;
            this.isSelected = isSelected;
            this.isEnabled = isEnabled;
        }
    }
}
