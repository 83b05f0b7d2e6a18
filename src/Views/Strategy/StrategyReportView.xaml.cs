/*
 * Code-behind for a WPF user control that only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace quant.Views.Strategy
{
    /// <summary>
    /// StrategyReportView.xaml 的交互逻辑
    /// </summary>
    public partial class StrategyReportView : UserControl
    {
        public StrategyReportView()
        {
            InitializeComponent();
        }
    }
}
