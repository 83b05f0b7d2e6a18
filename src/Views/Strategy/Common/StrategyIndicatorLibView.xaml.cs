/*
 * Code-behind for the strategy indicator library view; it only loads its XAML and holds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace quant.Views.Strategy.Common {
    /// <summary>
    /// StrategyIndicatorLibView.xaml 的交互逻辑
    /// </summary>
    public partial class StrategyIndicatorLibView : UserControl {
        public StrategyIndicatorLibView() {
            InitializeComponent();
        }
    }
}
