/*
 * Code-behind for the indicator market user control; its constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace quant.Views.Indicator
{
    /// <summary>
    /// IndicatorMarketView.xaml 的交互逻辑
    /// </summary>
    public partial class IndicatorMarketView : UserControl
    {
        public IndicatorMarketView()
        {
            InitializeComponent();
        }
    }
}
