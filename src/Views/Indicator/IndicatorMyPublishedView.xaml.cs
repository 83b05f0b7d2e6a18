/*
 * Code-behind whose constructor only loads this view's XAML layout.
 */
namespace quant.Views.Indicator
{
	public partial class IndicatorMyPublishedView
	{
        public IndicatorMyPublishedView()
        {
            InitializeComponent();
        }
    }
}
