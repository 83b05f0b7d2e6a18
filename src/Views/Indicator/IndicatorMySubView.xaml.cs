/*
 * Code-behind for this partial view; its constructor only loads the XAML layout.
 */
namespace quant.Views.Indicator
{
    /// <summary>
    /// IndicatorMySubView.xaml 的交互逻辑
    /// </summary>
    public partial class IndicatorMySubView
    {
        public IndicatorMySubView()
        {
            InitializeComponent();
        }
    }
}
