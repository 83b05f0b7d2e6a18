/*
 * Filters typed input in the strategy restriction view so that only digits, dots and minus signs
 * get through, by cancelling any text-composition event that contains another character.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace quant.Views.Strategy.Common {
    /// <summary>
    /// StrategyRestrictPartView.xaml 的交互逻辑
    /// </summary>
    public partial class StrategyRestrictPartView : UserControl {
        public StrategyRestrictPartView() {
            InitializeComponent();

        }

        private static bool IsNumber(String text)
        {
            Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            // Each composed chunk is checked on its own and only its characters are tested, so
            // "1.2.-" passes; a well-formed number is not enforced.
            return !regex.IsMatch(text);
        }

        private void OnlyNumberAllowed(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled keeps the text from reaching the control.
            if (!IsNumber(e.Text))
                e.Handled = true;
        }


    }
}
