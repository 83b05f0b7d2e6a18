/*
 * Dialog that centres itself over the application's main window once it has loaded, and can be
 * dragged by a left-button press on any part of it that does not handle the press itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace quant.Views.AI
{
    /// <summary>
    /// AIDescriptionEditDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AIDescriptionEditDialog : Window
    {
        public AIDescriptionEditDialog()
        {
            InitializeComponent();

            this.Loaded += AIDescriptionEditDialog_Loaded;
            this.MouseDown += AIDescriptionEditDialog_MouseDown;
        }

        private void AIDescriptionEditDialog_Loaded(object sender, RoutedEventArgs e)
        {
            var window = System.Windows.Application.Current.MainWindow;
            // ActualWidth and ActualHeight are measured by the time Loaded fires; a main window at
            // Left 100 and 1000 wide, with a 400-wide dialog, gives Left 100 + 300 = 400.
            this.Left = window.Left + (window.ActualWidth - this.ActualWidth) / 2;
            this.Top = window.Top + (window.ActualHeight - this.ActualHeight) / 2;
        }

        private void AIDescriptionEditDialog_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }
    }
}
