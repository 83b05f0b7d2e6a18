/*
 * Code-behind that only loads the indicator main view's XAML layout.
 */
using System.Windows.Controls;

namespace quant.Views.Indicator
{
	public partial class IndicatorMainView : UserControl
	{
		public IndicatorMainView()
		{
			InitializeComponent();
		}
	}
}
