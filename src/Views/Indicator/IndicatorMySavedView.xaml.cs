/*
 * Code-behind for the saved-indicators user control; it only loads its XAML layout.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace quant.Views.Indicator
{
	public partial class IndicatorMySavedView : UserControl
	{
        public IndicatorMySavedView()
        {
            InitializeComponent();
        }
	}
}
