/*
 * A draggable dialog that centres itself on the application's main window and limits typing in its
 * name text box to ASCII letters, digits and CJK ideographs in U+4E00 to U+9FFF. The filter is
 * registered as a preview text-input-start handler on load and removed on unload with the same
 * stored delegate. Loaded must therefore run before Unloaded so that both fields are set.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace quant.Views.Strategy
{
    public partial class StrategySaveAsDialog : Window
    {
        private TextBox nameTextBox;

        private TextCompositionEventHandler chineseTextHander;

        public StrategySaveAsDialog()
        {
            InitializeComponent();
            Loaded += StrategySaveAsDialog_Loaded;
            Unloaded += StrategySaveAsDialog_Unloaded;
            MouseDown += StrategySaveAsDialog_MouseDown;
        }

        void StrategySaveAsDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            TextCompositionManager.RemovePreviewTextInputStartHandler(nameTextBox, chineseTextHander);
        }

        void StrategySaveAsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Set where the window is opening, in the center of main window
            Window window = Application.Current.MainWindow;
            Left = window.Left + (window.ActualWidth - ActualWidth) / 2;
            Top = window.Top + (window.ActualHeight - ActualHeight) / 2;

            // Set chinese text input event from "NameTextBox"
            nameTextBox = this.FindName("NameTextBox") as TextBox;
            chineseTextHander = OnlyChineseAllowed;
            TextCompositionManager.AddPreviewTextInputStartHandler(nameTextBox, chineseTextHander);
        }

        void StrategySaveAsDialog_MouseDown(object sender, MouseButtonEventArgs e)
        {
            switch (e.ChangedButton)
            {
                case MouseButton.Left:
                    DragMove(); //窗口拖动
                    break;
            }
        }

        private static bool IsChinese(string text)
        {
            Regex regex = new Regex(@"[^A-Za-z0-9\u4e00-\u9fff]+");
            // Also returns true for empty text, since no match means no disallowed character was
            // found.
            return !regex.IsMatch(text);
        }

        private void OnlyChineseAllowed(object sender, TextCompositionEventArgs e)
        {
            // Writes each check result to the console; the check is then repeated to decide
            // whether to block the input.
            System.Console.WriteLine("is chinese: {0}", IsChinese(e.Text));
            if (!IsChinese(e.Text))
            {
                e.Handled = true;
            }
        }
    }
}
