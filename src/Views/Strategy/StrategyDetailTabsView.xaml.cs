/*
 * Code-behind for the strategy detail tabs view; it loads only the XAML content, with no added
 * logic.
 */
using quant.ViewModels.Strategy;
using System.Windows.Controls;

namespace quant.Views.Strategy
{
    /// <summary>
    /// StrategyDetailTabsView.xaml 的交互逻辑
    /// </summary>
    public partial class StrategyDetailTabsView : UserControl
    {
        public StrategyDetailTabsView()
        {
            InitializeComponent();
        }
    }
}
