/*
 * Code-behind for the indicator detail user control; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace quant.Views.Indicator
{
    /// <summary>
    /// IndicatorDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class IndicatorDetailView : UserControl
    {
        public IndicatorDetailView()
        {
            InitializeComponent();
        }
    }
}
