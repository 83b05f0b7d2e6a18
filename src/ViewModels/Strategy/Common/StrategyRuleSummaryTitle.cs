/*
 * Describes the title of a summary block with an optional button made of text, an icon and a
 * command. The button is shown only while a command is set. The icon's visibility follows whether
 * an icon name is given. Both visibility flags are read-only and change only through the
 * constructor and the two setters below.
 */
using System.Windows.Input;

namespace quant.ViewModels.Strategy.Common
{
    class StrategyRuleSummaryTitle : ViewModelBase
    {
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

        private string titleButtonText;
        public string TitleButtonText
        {
            get
            {
                return titleButtonText;
            }
            set
            {
                titleButtonText = value;
                NotifyPropertyChanged("TitleButtonText");
            }
        }

        private string titleButtonIcon;
        public string TitleButtonIcon
        {
            get
            {
                return titleButtonIcon;
            }
            set
            {
                titleButtonIcon = value;
                NotifyPropertyChanged("TitleButtonIcon");
                // Flips the flag only when it disagrees with the new value. A null icon hides it,
                // and any non-null icon shows it, including "Plus" and even when the button itself
                // is hidden.
                if ((titleButtonIcon == null && isIconVisible) || (titleButtonIcon != null && !isIconVisible))
                {
                    isIconVisible = !isIconVisible;
                    NotifyPropertyChanged("IsIconVisible");
                }
            }
        }

        private ICommand titleButtonCommand;
        public ICommand TitleButtonCommand
        {
            get
            {
                return titleButtonCommand;
            }
            set
            {
                titleButtonCommand = value;
                NotifyPropertyChanged("TitleButtonCommand");
                // The button follows the same rule: setting a command shows it, and setting null
                // hides it. The icon flag is left alone.
                if ((titleButtonCommand == null && isButtonVisible) || (titleButtonCommand != null && !isButtonVisible))
                {
                    isButtonVisible = !isButtonVisible;
                    NotifyPropertyChanged("IsButtonVisible");
                }
            }
        }

        private bool isButtonVisible;
        public bool IsButtonVisible
        {
            get
            {
                return isButtonVisible;
            }
        }

        private bool isIconVisible;
        public bool IsIconVisible
        {
            get
            {
                return isIconVisible;
            }
        }

        public StrategyRuleSummaryTitle(string title, string titleButtonText = null, string titleButtonIcon = null, ICommand titleButtonCommand = null) : base()
        {
            this.title = title;
            this.titleButtonText = titleButtonText;
            this.titleButtonIcon = titleButtonIcon;
            this.titleButtonCommand = titleButtonCommand;

            // No command hides both and falls back to the "Plus" icon name, replacing any icon
            // that was given. A command without an icon shows the button, hides the icon and also
            // uses "Plus". A command with an icon shows both.
            if (titleButtonCommand == null)
            {
                isButtonVisible = false;
                isIconVisible = false;
                this.titleButtonIcon = "Plus";
            }
            else if (titleButtonIcon == null)
            {
                isButtonVisible = true;
                isIconVisible = false;
                this.titleButtonIcon = "Plus";
            }
            else
            {
                isButtonVisible = true;
                isIconVisible = true;
            }
        }
    }
}
