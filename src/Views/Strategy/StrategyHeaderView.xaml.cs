/*
 * Code-behind for the strategy header view; it only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace quant.Views.Strategy
{
    /// <summary>
    /// StrategyHeaderView.xaml 的交互逻辑
    /// </summary>
    public partial class StrategyHeaderView : UserControl
    {
        public StrategyHeaderView()
        {
            InitializeComponent();
        }
    }
}
