/*
 * Bindable model of a navigation button that holds a key, title, icon path and enabled flag, each
 * raising a change notification when set.
 */
namespace quant.ViewModels.common
{
    class NavButtonModel : ViewModelBase
    {
        private string key;
        public string Key
        {
            get { return key; }
            set
            {
                key = value;
                NotifyPropertyChanged("Key");
            }
        }

        private string icon;
        public string Icon
        {
            get { return icon; }
            set
            {
                icon = value;
                NotifyPropertyChanged("Icon");
            }
        }

        private string title;
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                NotifyPropertyChanged("Title");
            }
        }

        private bool isEnabled;

        public bool IsEnabled
        {
            get { return isEnabled; }
            set {
                isEnabled = value;
                NotifyPropertyChanged("IsEnabled");
            }
        }


        public NavButtonModel()
        {

        }

        /// <summary>
        /// Assigns the fields directly, so construction raises no notifications. Buttons are
        /// enabled unless told otherwise, while the parameterless constructor leaves IsEnabled
        /// false.
        /// </summary>
        public NavButtonModel(string key, string title, string icon, bool isEnabled = true)
        {
            this.key = key;
            this.icon = icon;
            this.title = title;
            this.isEnabled = isEnabled;
        }
    }
}
