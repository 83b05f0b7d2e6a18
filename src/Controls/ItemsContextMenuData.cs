/*
 * Describes one context-menu entry: its display name, icon name, whether the icon shows, the
 * command run on click, a callback run when the menu opens, and a free Tag. Name, Icon, Action and
 * IsShowIcon raise change notifications, so an open menu can reflect edits such as those an
 * OpeningAction makes.
 */
using quant.Utils;
using quant.ViewModels;
using System;
using System.Windows.Input;

namespace quant.Controls
{
    internal class ItemsContextMenuData : ViewModelBase
    {
        private bool isShowIcon;

        private string name;

        private string icon;

        private Action<ItemsContextMenuData, object> openingAction;

        private ICommand action;

        public ItemsContextMenuData()
        {
        }

        /// <summary>
        /// The three constructors differ only in the click delegate they wrap into a command; a
        /// null icon stores "Plus" but hides it, so icon null gives Icon "Plus" and IsShowIcon
        /// false.
        /// </summary>
        public ItemsContextMenuData(string icon, string name, Action action = null, Action<ItemsContextMenuData, object> openingAction = null, Object tag = null)
        {
            Tag = tag;
            this.name = name;
            this.icon = icon ?? "Plus";
            this.openingAction = openingAction;
            this.action = action == null ? null : new RelayCommand(action);
            this.isShowIcon = icon != null;
        }

        public ItemsContextMenuData(string icon, string name, Action<Object> action = null, Action<ItemsContextMenuData, object> openingAction = null, object tag = null)
        {
            Tag = tag;
            this.name = name;
            this.icon = icon ?? "Plus";
            this.openingAction = openingAction;
            this.action = action == null ? null : new RelayCommand<object>(action);
            this.isShowIcon = icon != null;
        }

        public ItemsContextMenuData(string icon, string name, Action<Object, ItemsContextMenuData> action = null, Action<ItemsContextMenuData, object> openingAction = null, object tag = null)
        {
            Tag = tag;
            this.name = name;
            this.icon = icon ?? "Plus";
            this.openingAction = openingAction;
            // Passes the entry itself as the second argument, so one shared handler can tell which
            // entry was clicked.
            this.action = action == null ? null : new RelayCommand<object>((data) =>
            {
                action(data, this);
            });
            this.isShowIcon = icon != null;
        }

        public object Tag { get;set; }

        public string Name { get => name; set { name = value; NotifyPropertyChanged("Name"); } }

        /// <summary>
        /// The setter shows the icon only when it is non-empty, while the constructors test only
        /// for null, so an icon of "" is shown when given to a constructor but hidden when given to
        /// this setter.
        /// </summary>
        public string Icon { get => icon; set { icon = value; IsShowIcon = !string.IsNullOrEmpty(icon); NotifyPropertyChanged("Icon"); } }

        /// <summary>
        /// Raises no change notification; ItemsContextMenu reads it each time the menu opens.
        /// </summary>
        public Action<ItemsContextMenuData, Object> OpeningAction { get => openingAction; set { openingAction = value; } }

        public ICommand Action { get => action; set { action = value; NotifyPropertyChanged("Action"); } }

        public bool IsShowIcon { get => isShowIcon; set { isShowIcon = value; NotifyPropertyChanged("IsShowIcon"); } }
    }
}
