/*
 * Centers the dialog over the application's main window once it is loaded, lets a left-button
 * press drag it, and filters typing in the month text box. Loaded looks up the Border and
 * MonthTextBox elements by name and registers a text-input-start handler on the text box. Unloaded
 * removes that handler. Each mouse press also moves focus to the Border, once Loaded has found it.
 */
using log4net;
using quant.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace quant.Views.Strategy
{
    /// <summary>
    /// StrategyBacktestTimeDialog.xaml 的交互逻辑
    /// </summary>
    public partial class StrategyBacktestTimeDialog : Window
    {
        Border border;
        TextBox monthTextBox;
        TextCompositionEventHandler numberTextHander;

        public StrategyBacktestTimeDialog()
        {
            InitializeComponent();
            this.Loaded += StrategyBacktestTimeDialog_Loaded;
            this.Unloaded += StrategyBacktestTimeDialog_Unloaded;
            this.MouseDown += StrategyBacktestTimeDialog_MouseDown;
        }

        private void StrategyBacktestTimeDialog_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
            if (border != null)
            {
                border.Focus();
            }
        }

        private void StrategyBacktestTimeDialog_Loaded(object sender, RoutedEventArgs e)
        {
            var parent = Application.Current.MainWindow;
            // ActualWidth and ActualHeight are only known after layout, which is why centering
            // waits for Loaded. For example, a parent at Left 100 and 1000 wide with a 400-wide
            // dialog gives 100 + (1000 - 400) / 2 = 400.
            this.Left = parent.Left + (parent.ActualWidth - this.ActualWidth) / 2;
            this.Top = parent.Top + (parent.ActualHeight - this.ActualHeight) / 2;

            border = this.FindName("Border") as Border;
            monthTextBox = this.FindName("MonthTextBox") as TextBox;

            // Stored in a field so Unloaded can pass it to the matching remove call.
            numberTextHander = new TextCompositionEventHandler(OnlyNumberAllowed);
            TextCompositionManager.AddPreviewTextInputStartHandler(monthTextBox, numberTextHander);
        }

        private void StrategyBacktestTimeDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            TextCompositionManager.RemovePreviewTextInputStartHandler(monthTextBox, numberTextHander);
        }

        private static bool IsNumber(string text)
        {
            // Accepts only ASCII digits and the empty string. For example, "12" passes, while "1a"
            // or "-" fails.
            Regex regex = new Regex(@"^[0-9]*$");
            return regex.IsMatch(text);
        }

        private void OnlyNumberAllowed(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled stops the rejected text from reaching the text box.
            if (!IsNumber(e.Text))
                e.Handled = true;
        }
    }
}
