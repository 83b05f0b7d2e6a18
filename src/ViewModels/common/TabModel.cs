/*
 * Bindable model of one tab: its key, title, icon, selection flag and the view model shown as its
 * content, each raising a change notification when set.
 */
namespace quant.ViewModels.common
{
    class TabModel : ViewModelBase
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

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        private ViewModelBase viewModel;
        public ViewModelBase ViewModel
        {
            get { return viewModel; }
            set
            {
                viewModel = value;
                NotifyPropertyChanged("ViewModel");
            }
        }

        public TabModel()
        {

        }

        /// <summary>
        /// Sets the fields directly, so construction raises no notifications. The icon defaults to
        /// the empty string and the content view model to null.
        /// </summary>
        public TabModel(string key, string title, string icon = "", bool isSelected = false, ViewModelBase vm = null)
        {
            this.key = key;
            this.title = title;
            this.icon = icon;
            this.isSelected = isSelected;
            this.viewModel = vm;
        }

        public override string ToString()
        {
            // Gives a one-line text form of the tab, such as "Key: home, Title: Home, Icon: ,
            // IsSelected: False"; ViewModel is left out.
            return "Key: " + Key +", "+
                "Title: " + Title + ", " +
                "Icon: " + Icon + ", " +
                "IsSelected: " + IsSelected;
        }
    }
}
