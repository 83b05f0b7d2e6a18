/*
 * Code-behind for the view of the user's published strategies; it only loads the XAML content,
 * with no extra behavior.
 */
using quant.Utils;
using quant.ViewModels.Strategy;
using System.Windows.Controls;
using System.Windows;

namespace quant.Views.Strategy
{
    /// <summary>
    /// StrategyMyPublishedView.xaml 的交互逻辑
    /// </summary>
    public partial class StrategyMyPublishedView : UserControl
    {
        public StrategyMyPublishedView()
        {
            InitializeComponent();
        }
    }
}
