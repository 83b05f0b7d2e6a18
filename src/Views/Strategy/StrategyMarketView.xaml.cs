/*
 * Code-behind for the strategy market view; it only loads the XAML-defined content, with no extra
 * behavior.
 */
using quant.ViewModels.Strategy;
using quant.Utils;
using System.Windows.Controls;
using System.Windows;

namespace quant.Views.Strategy
{
    /// <summary>
    /// StrategyMarketView.xaml 的交互逻辑
    /// </summary>
    public partial class StrategyMarketView : UserControl
    {
        public StrategyMarketView()
        {
            InitializeComponent();
        }
    }
}
