/*
 * Code-behind for the strategy indicator-groups part view, which only loads its XAML layout and
 * adds no behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace quant.Views.Strategy.Common {
    /// <summary>
    /// StrategyIndicatorGroupsPartView.xaml 的交互逻辑
    /// </summary>
    public partial class StrategyIndicatorGroupsPartView : UserControl {
        public StrategyIndicatorGroupsPartView() {
            InitializeComponent();
        }
    }
}
