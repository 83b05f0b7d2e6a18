/*
 * Publish dialog that centres itself over the main window when loaded, passes itself to its
 * IndicatorPublishDialogModel, moves on a left-button drag, and rejects typed non-digit characters
 * in the fields that use PreviewNumberInput.
 */
using quant.ViewModels.Indicator;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace quant.Views.Indicator
{
    /// <summary>
    /// IndicatorPublishDialog.xaml 的交互逻辑
    /// </summary>
    public partial class IndicatorPublishDialog : Window
    {
        public IndicatorPublishDialog()
        {
            InitializeComponent();

            this.Loaded += IndicatorPublishDialog_Loaded;
            this.MouseDown += IndicatorPublishDialog_MouseDown;
        }

        private void IndicatorPublishDialog_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void IndicatorPublishDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Centring uses sizes measured before Loaded; afterwards the DataContext must be an
            // IndicatorPublishDialogModel, or the SetWindow call throws.
            var window = System.Windows.Application.Current.MainWindow;
            this.Left = window.Left + (window.ActualWidth - this.ActualWidth) / 2;
            this.Top = window.Top + (window.ActualHeight - this.ActualHeight) / 2;

            (this.DataContext as IndicatorPublishDialogModel).SetWindow(this);
        }        
        private void PreviewNumberInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of non-digits, so setting Handled rejects input such as
            // "a" or "-", while "42" passes through.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("[^0-9]+");

            e.Handled = r.IsMatch(e.Text);
        }
    }
}
