/*
 * Code-behind for the settings About view; it only loads its XAML content and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace quant.Views.Settings {
    /// <summary>
    /// SettingsAboutView.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsAboutView : UserControl {
        public SettingsAboutView() {
            InitializeComponent();
        }
    }
}
