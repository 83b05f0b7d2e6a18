/*
 * Code-behind for the backtest window; it loads the XAML content and adds no behavior of its own.
 */
using log4net;
using quant.Utils;
using System.Windows;

namespace quant.Views.Strategy
{
    /// <summary>
    /// StrategyBacktestWindow.xaml 的交互逻辑
    /// </summary>
    public partial class StrategyBacktestWindow : Window
    {
        public StrategyBacktestWindow()
        {
            InitializeComponent();
        }
    }
}
