/*
 * Centers the dialog over the application's main window once it is loaded, and lets a left-button
 * press anywhere on it drag the window.
 */
using System.Windows;

namespace quant.Views.Strategy
{
    /// <summary>
    /// StrategyCreateDialog.xaml 的交互逻辑
    /// </summary>
    public partial class StrategyCreateDialog : Window
    {
        public StrategyCreateDialog()
        {
            InitializeComponent();
            this.Loaded += IndicatorCreateDialog_Loaded;
            this.MouseDown += IndicatorCreateDialog_MouseDown;
        }

        private void IndicatorCreateDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded because the dialog's ActualWidth and ActualHeight are zero before
            // layout.
            var parent = Application.Current.MainWindow;
            this.Left = parent.Left + (parent.ActualWidth - this.ActualWidth) / 2;
            this.Top = parent.Top + (parent.ActualHeight - this.ActualHeight) / 2;
        }

        private void IndicatorCreateDialog_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is down, so other buttons are ignored.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                this.DragMove();
            }
        }
    }
}
