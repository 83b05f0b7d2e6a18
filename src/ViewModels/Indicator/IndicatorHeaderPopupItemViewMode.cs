/*
 * A bindable popup-menu entry for the indicator header. It holds a key, an icon name and a title,
 * and raises a change notification by property name whenever one of them is set.
 */
using GalaSoft.MvvmLight;

namespace quant.ViewModels.Indicator
{
    class IndicatorHeaderPopupItemViewMode : ViewModelBase
    {
        private string key;
        private string icon;
        private string title;
        public string Key { set { key = value; NotifyPropertyChanged("Key"); } get { return key; } }
        public string Icon { set { icon = value; NotifyPropertyChanged("Icon"); } get { return icon; } }
        public string Title { set { title = value; NotifyPropertyChanged("Title"); } get { return title; } }

        public IndicatorHeaderPopupItemViewMode()
        {
        }

        /// <summary>
        /// Writes the fields directly, so no notifications are raised while an item is being built.
        /// </summary>
        public IndicatorHeaderPopupItemViewMode(string key, string icon, string title)
        {
            this.key = key;
            this.icon = icon;
            this.title = title;
        }
    }
}
