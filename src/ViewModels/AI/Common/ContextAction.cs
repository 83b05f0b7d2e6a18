/*
 * Bindable item for a context menu or action list, holding a label, an icon name, a command and
 * arbitrary data, each setter raising change notification. The constructors take a handler
 * receiving this item, a plain action or a ready command, and wrap the first two in a
 * RelayCommand.
 */
using quant.Utils;
using System;
using System.Windows.Input;

namespace quant.ViewModels.AI.Common
{
    class ContextAction: ViewModelBase
    {
        private bool isShowIcon;
        private String name;
        private String icon;
        private ICommand action;
        private Object data;

        public String Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public String Icon
        {
            get { return icon; }
            set
            {
                icon = value;
                NotifyPropertyChanged("Icon");
                // Setting an icon also sets visibility: null or empty hides it.
                IsShowIcon = !String.IsNullOrEmpty(icon);
            }
        }

        public ICommand Action
        {
            get { return action; }
            set
            {
                action = value;
                NotifyPropertyChanged("Action");
            }
        }

        public Object Data
        {
            get { return data; }
            set
            {
                data = value;
                NotifyPropertyChanged("Data");
            }
        }

        public bool IsShowIcon
        {
            get { return isShowIcon; }
            set
            {
                isShowIcon = value;
                NotifyPropertyChanged("IsShowIcon");
            }
        }

        public ContextAction() { }
        public ContextAction(Object data, String name, Action<ContextAction> action = null, String icon = null)
        {
            this.data = data;
            this.name = name;
            // Without an icon argument "Plus" is stored but IsShowIcon stays false, so nothing
            // shows until Icon is assigned.
            this.icon = icon ?? "Plus";
            // The command passes this item to the handler, so one handler can serve many items and
            // read each one's Data.
            this.action = action == null ? null : new RelayCommand(() =>
            {
                action.Invoke(this);
            });
            this.isShowIcon = icon != null;
        }
        public ContextAction(Object data, String name, Action action = null, String icon = null)
        {
            this.data = data;
            this.name = name;
            this.icon = icon ?? "Plus";
            this.action = action == null ? null : new RelayCommand(action);
            this.isShowIcon = icon != null;
        }
        public ContextAction(Object data, String name, ICommand action = null, String icon = null)
        {
            this.data = data;
            this.name = name;
            this.icon = icon ?? "Plus";
            this.action = action;
            this.isShowIcon = icon != null;
        }
    }
}
