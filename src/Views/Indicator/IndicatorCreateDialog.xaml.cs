/*
 * A dialog window that centres itself over the application's main window once loaded and can be
 * dragged with the left mouse button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace quant.Views.Indicator {
    /// <summary>
    /// IndicatorCreateDialog.xaml 的交互逻辑
    /// </summary>
    public partial class IndicatorCreateDialog : Window {
        public IndicatorCreateDialog() {
            InitializeComponent();
            this.Loaded += IndicatorCreateDialog_Loaded;
            this.MouseDown += IndicatorCreateDialog_MouseDown;
        }

        private void IndicatorCreateDialog_Loaded(object sender, RoutedEventArgs e)
        {
            Window owner = Application.Current.MainWindow;

            // ActualWidth and ActualHeight are known only after layout, which is why this runs on
            // Loaded. For example, an owner at Left 100 and 800 wide with a 400-wide dialog gives
            // Left 300.
            this.Left = owner.Left + (owner.ActualWidth - this.ActualWidth) / 2;
            this.Top = owner.Top + (owner.ActualHeight - this.ActualHeight) / 2;
        }

        private void IndicatorCreateDialog_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is valid only while the left button is down, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();


        }
    }
}
