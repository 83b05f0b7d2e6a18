/*
 * Code-behind for the indicator header user control; its constructor only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace quant.Views.Indicator
{
    /// <summary>
    /// IndicatorHeaderView.xaml 的交互逻辑
    /// </summary>
    public partial class IndicatorHeaderView : UserControl
    {
        public IndicatorHeaderView()
        {
            InitializeComponent();
        }
    }
}
