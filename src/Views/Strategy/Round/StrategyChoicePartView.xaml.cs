/*
 * Limits typed input in the round strategy choice view to digits 0-9 by marking any
 * text-composition event with another character as handled, which keeps that text out of the
 * control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace quant.Views.Strategy.Round {
    /// <summary>
    /// StrategyChoicePartView.xaml 的交互逻辑
    /// </summary>
    public partial class StrategyChoicePartView : UserControl {
        public StrategyChoicePartView() {
            InitializeComponent();
        }


        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            // Handled becomes true on any non-digit, so "5" passes while "-" or "." are dropped;
            // empty text matches nothing and passes.
            e.Handled = regex.IsMatch(e.Text);
        }


    }
}
