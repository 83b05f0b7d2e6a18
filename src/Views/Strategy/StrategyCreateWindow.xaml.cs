/*
 * Connects the window to its view model when it loads: a StrategyCreateWindowModel DataContext
 * gets this window and handles its Closing event.
 */
using quant.ViewModels.Strategy;
using System.Windows;

namespace quant.Views.Strategy
{
    /// <summary>
    /// StrategyCreateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class StrategyCreateWindow : Window
    {
        public StrategyCreateWindow()
        {
            InitializeComponent(); 
            this.Loaded += StrategyCreateWindow_Loaded;
        }

        private void StrategyCreateWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // A null or other DataContext leaves the window unconnected.
            var windowModel = this.DataContext as StrategyCreateWindowModel;
            if (windowModel != null)
            {
                windowModel.Window = this;
                this.Closing += windowModel.OnWindowClosing;
            }
        }
    }
}
