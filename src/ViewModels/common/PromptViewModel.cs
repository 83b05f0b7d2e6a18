/*
 * Provides one overlay that shows either a timed toast or a modal alert with buttons. The toast
 * methods set the icon, colors and title, mark the overlay as a toast and start a timer whose
 * first tick closes it. ShowAlert instead stops any toast timer, lays out the buttons and waits
 * for AlertButtonClick, which runs the supplied callback once and hides the overlay. IsVisible
 * raises OnVisibilityChange so an owner can react when the overlay appears or closes.
 * PromptAlertButton is the per-button layout data the alert builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Timers;
using GalaSoft.MvvmLight.Command;

namespace quant.ViewModels.common
{
    /// <summary>
    /// Layout data for one alert button. Its properties raise no notifications, so ShowAlert
    /// assigns a new list to Buttons rather than editing these.
    /// </summary>
    class PromptAlertButton
    {
        private int index;
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        private string title;
        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        private double width;
        public double Width
        {
            get { return width; }
            set { width = value; }
        }

        private bool isBorderVisible;
        public bool IsBorderVisible
        {
            get { return isBorderVisible; }
            set { isBorderVisible = value; }
        }

        public PromptAlertButton(int index, string title, double width, bool isBorderVisible)
        {
            this.Index = index;
            this.Title = title;
            this.Width = width;
            this.IsBorderVisible = isBorderVisible;
        }
    }

    class PromptViewModel : ViewModelBase
    {
        private static readonly string ICON_NULL = @"../../assets/images/blank.png";
        private static readonly string ICON_LOAIDN = @"../../assets/images/loading-big.gif";
        private static readonly string ICON_SUCCESS = @"../../assets/images/check.png";
        private static readonly string ICON_FAIL = @"../../assets/images/fail.png";
        private static readonly string ICON_TIP = @"../../assets/images/info.png";
        /// <summary>
        /// Milliseconds a timed toast stays visible when no duration is given.
        /// </summary>
        private const int DEFAULT_DURATION = 1000;

        private Timer timer;

        public delegate void VisibilityChange(bool isVisible);
        public event VisibilityChange OnVisibilityChange;

        private bool isVisible;
        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                isVisible = value;
                NotifyPropertyChanged("IsVisible");

                // Raised on every assignment, even when the value does not change.
                if (OnVisibilityChange != null)
                {
                    OnVisibilityChange(isVisible);
                }
            }
        }

        /// <summary>
        /// IsToast and IsAlert are two views of the single isToast flag; each setter notifies both
        /// so bound elements stay in step.
        /// </summary>
        public bool IsToast
        {
            get
            {
                return isToast;
            }
            set
            {
                isToast = value;
                NotifyPropertyChanged("IsToast");
                NotifyPropertyChanged("IsAlert");
            }
        }

        public bool IsAlert
        {
            get
            {
                return !isToast;
            }
            set
            {
                isToast = !value;
                NotifyPropertyChanged("IsToast");
                NotifyPropertyChanged("IsAlert");
            }
        }

        private bool isToast = true;

        private string backgroudColor = "black";
        public string BackgroundColor
        {
            get
            {
                return backgroudColor;
            }
            set
            {
                backgroudColor = value;
                NotifyPropertyChanged("BackgroundColor");
            }
        }

        private double opacity = 0.314;
        public double Opacity
        {
            get
            {
                return opacity;
            }
            set
            {
                opacity = value;
                NotifyPropertyChanged("Opacity");
            }
        }

        private string icon = @"../../assets/images/loading-big.gif";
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

        private string title = "正在加载";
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

        private string message = "";
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
                NotifyPropertyChanged("Message");
            }
        }

        private List<PromptAlertButton> buttons;
        public List<PromptAlertButton> Buttons
        {
            get
            {
                return buttons;
            }
            set
            {
                buttons = value;
                NotifyPropertyChanged("Buttons");
            }
        }

        public PromptViewModel()
        {
            
        }

        private void startTimer(int ms)
        {
            stopTimer();
            timer = new Timer(ms);
            // Each tick calls CloseToast, which stops and disposes this timer, so despite
            // AutoReset the toast closes on the first tick.
            timer.Elapsed += (sender, e) =>
            {
                CloseToast();
            };
            timer.AutoReset = true;
            timer.Enabled = true;
            // The toast becomes visible only once its closing timer is running.
            IsVisible = true;
        }

        private void stopTimer()
        {
            if(timer != null)
            {
                timer.Stop();
                timer.Dispose();
            }
            // Null marks that no toast timer is running, so calling this again has no effect.
            timer = null;
        }

        //定时
        public void ShowSuccess(string title = "", int ms = DEFAULT_DURATION)
        {
            ShowToast(ToastType.SUCCESS, title, ms);
        }

        //定时
        public void ShowFail(string title = "", int ms = DEFAULT_DURATION)
        {
            ShowToast(ToastType.FAIL, title, ms);
        }

        //调用者自己关闭
        public void ShowLoading(string title, int ms = Int32.MaxValue)
        {
            // Int32.MaxValue ms is about 24.8 days, so the toast effectively stays until another
            // prompt or CloseToast replaces it.
            ShowToast(ToastType.LOADING, title, ms);
        }

        //定时
        public void ShowTip(string title, int ms = DEFAULT_DURATION)
        {
            ShowToast(ToastType.TIP, title, ms);
        }

        //定时
        public void ShowToast(ToastType type, string title, int ms = DEFAULT_DURATION)
        {
            // A type outside these four cases leaves the previous Icon in place.
            switch (type)
            {
                case ToastType.LOADING:
                    Icon = ICON_LOAIDN;
                    break;
                case ToastType.SUCCESS:
                    Icon = ICON_SUCCESS;
                    break;
                case ToastType.FAIL:
                    Icon = ICON_FAIL;
                    break;
                case ToastType.TIP:
                    Icon = ICON_TIP;
                    break;
            }
            // Toasts use a nearly transparent white backdrop at opacity 0.03, unlike the black
            // backdrop at 0.618 used by alerts.
            BackgroundColor = "white";
            Opacity = 0.03;
            Title = title;
            IsToast = true;

            startTimer(ms);
        }

        //调用者自己关闭
        public void ShowPermanentToast(ToastType type, string title)
        {
            ShowToast(type, title, Int32.MaxValue);
        }

        public void CloseToast()
        {
            stopTimer();
            IsVisible = false;
            // ShowAlert does not set Icon, so an alert shown after this displays the blank image
            // rather than the last toast icon.
            Icon = ICON_NULL;
        }

        public void ShowAlert(string title, string message, List<string> buttons, Action<int> clickCallback = null)
        {
            //关闭Toast
            stopTimer();

            //改变样式
            BackgroundColor = "black";
            Opacity = 0.618;
            Title = title;
            Message = message;

            // Writes the field first, then assigns the same list through Buttons only to raise the
            // notification.
            this.buttons = new List<PromptAlertButton>();
            int btnCount = buttons.Count;
            for (int i = 0, n = btnCount - 1; i <= n; i++)
            {
                // Buttons split 300 units of width evenly, and every button except the last draws
                // a border. With three titles each is 100 wide, and buttons 0 and 1 have borders.
                // An empty list yields no buttons; a null list throws at Count.
                bool isBordderVisible = i < n;
                this.buttons.Add(new PromptAlertButton(i, buttons[i], 300.0 / buttons.Count, isBordderVisible));
            }
            Buttons = this.buttons;

            // Kept until a button is clicked; a later ShowAlert replaces it.
            this.clickCallback = clickCallback;

            IsAlert = true;
            IsVisible = true;
        }

        private Action<int> clickCallback;
        public ICommand AlertButtonClick
        {
            get
            {
                return new RelayCommand<int>((index) =>
                {
                    if (clickCallback != null)
                    {
                        clickCallback(index);
                        // Cleared after one call, so each alert's callback runs at most once.
                        clickCallback = null;
                    }
                    IsVisible = false;
                });
            }
        }
    }
}
