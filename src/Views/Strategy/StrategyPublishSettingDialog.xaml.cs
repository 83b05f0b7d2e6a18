/*
 * A draggable dialog window that centres itself on the application's main window when loaded and
 * filters typing in two named text boxes. The name box accepts only ASCII letters, digits and CJK
 * ideographs, and the Qcoin box accepts only digits. Both filters are attached through
 * TextCompositionManager's preview text-input-start event on load and detached on unload, using
 * the same stored delegates. A left mouse press that reaches the window starts a window drag.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace quant.Views.Strategy
{
    public partial class StrategyPublishSettingDialog : Window
    {
        private TextBox nameTextBox;
        private TextBox qcoinTextBox;
        private TextBox pointsTextBox;

        /// <summary>
        /// Kept in fields so the unload handler removes exactly the delegate instances that were
        /// added on load.
        /// </summary>
        private TextCompositionEventHandler chineseTextHander;
        private TextCompositionEventHandler numberTextHander;

        public StrategyPublishSettingDialog()
        {
            InitializeComponent();
            Loaded += StrategyPublishSettingDialog_Loaded;
            Unloaded += StrategyPublishSettingDialog_Unloaded;
            MouseDown += StrategyPublishSettingDialog_MouseDown;
        }

        void StrategyPublishSettingDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Set where the window is opening, in the center of main window
            Window window = Application.Current.MainWindow;
            // Offsets by half the size difference on each axis. For example, a main window at Left
            // 100 that is 1200 wide, with a 400-wide dialog, gives Left = 100 + 400 = 500.
            Left = window.Left + (window.ActualWidth - ActualWidth) / 2;
            Top = window.Top + (window.ActualHeight - ActualHeight) / 2;

            // Set chinese text input event from "NameTextBox"
            nameTextBox = this.FindName("NameTextBox") as TextBox;
            qcoinTextBox = this.FindName("QcoinTextBox") as TextBox;
            chineseTextHander = OnlyChineseAllowed;
            numberTextHander = OnlyNumberAllowed;
            TextCompositionManager.AddPreviewTextInputStartHandler(nameTextBox, chineseTextHander);
            TextCompositionManager.AddPreviewTextInputStartHandler(qcoinTextBox, numberTextHander);
        }

        void StrategyPublishSettingDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            TextCompositionManager.RemovePreviewTextInputStartHandler(nameTextBox, chineseTextHander);
            TextCompositionManager.RemovePreviewTextInputStartHandler(qcoinTextBox, numberTextHander);
        }

        void StrategyPublishSettingDialog_MouseDown(object sender, MouseButtonEventArgs e)
        {
            switch (e.ChangedButton)
            {
                case MouseButton.Left:
                    DragMove(); //窗口拖动
                    break;
            }
        }

        private static bool IsNumber(string text)
        {
            // Anchored and using *, so an empty string also counts as a number.
            Regex regex = new Regex("^[0-9]*$");
            return regex.IsMatch(text);
        }

        private static bool IsChinese(string text)
        {
            // Matches any run of characters outside ASCII letters, digits and U+4E00 to U+9FFF.
            // The method returns true only when no such character exists, which includes empty
            // text.
            Regex regex = new Regex(@"[^A-Za-z0-9\u4e00-\u9fff]+");
            return !regex.IsMatch(text);
        }

        private void OnlyNumberAllowed(object sender, TextCompositionEventArgs e)
        {
            if (!IsNumber(e.Text))
            {
                e.Handled = true;
            }
        }

        private void OnlyChineseAllowed(object sender, TextCompositionEventArgs e)
        {
            System.Console.WriteLine("is chinese: {0}", IsChinese(e.Text));
            if (!IsChinese(e.Text))
            {
                e.Handled = true;
            }
        }
    }
}
