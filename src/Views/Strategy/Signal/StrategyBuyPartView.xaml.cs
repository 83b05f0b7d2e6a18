/*
 * Code-behind for a WPF user control. Its text-input handler marks the input as handled, so the
 * text is dropped, whenever the typed text contains any character other than 0 to 9.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace quant.Views.Strategy.Signal
{
    /// <summary>
    /// StrategyBuyPartView.xaml 的交互逻辑
    /// </summary>
    public partial class StrategyBuyPartView : UserControl
    {
        public StrategyBuyPartView()
        {
            InitializeComponent();
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
