/*
 * Code-behind for a WPF user control that only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace quant.Views.Strategy.Signal
{
    /// <summary>
    /// StrategySellPartView.xaml 的交互逻辑
    /// </summary>
    public partial class StrategySellPartView : UserControl
    {
        public StrategySellPartView()
        {
            InitializeComponent();
        }
    }
}
