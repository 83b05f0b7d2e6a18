/*
 * Bindable model of one popup menu item with a key, icon and title, each raising a change
 * notification when set.
 */
namespace quant.ViewModels.common
{
    class PopupItemViewModel : ViewModelBase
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
            get
            {
                return icon;
            }
            set
            {
                icon = value;
                NotifyPropertyChanged("Icon");
            }
        }

        private string title;

        public string Title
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

        public PopupItemViewModel()
        {
        }

        /// <summary>
        /// Takes icon before title, the reverse of NavButtonModel's constructor, and sets the
        /// fields without notifying.
        /// </summary>
        public PopupItemViewModel(string key, string icon, string title)
        {
            this.key = key;
            this.icon = icon;
            this.title = title;
        }
    }
}
