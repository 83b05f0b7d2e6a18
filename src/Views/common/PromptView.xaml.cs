/*
 * Code-behind for the prompt control; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace quant.Views.common
{
    /// <summary>
    /// PromptView.xaml 的交互逻辑
    /// </summary>
    public partial class PromptView : UserControl
    {
        public PromptView() {
            InitializeComponent();
        }
    }
}
