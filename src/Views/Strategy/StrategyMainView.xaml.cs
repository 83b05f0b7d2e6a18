/*
 * Code-behind for the strategy main view; it loads the XAML content and adds no logic.
 */
using quant.Utils;
using System.Windows;
using System.Windows.Controls;

namespace quant.Views.Strategy
{
    /// <summary>
    /// StrategyMainView.xaml 的交互逻辑
    /// </summary>
    public partial class StrategyMainView : UserControl
    {
        public StrategyMainView()
        {
            InitializeComponent();
        }
    }
}
