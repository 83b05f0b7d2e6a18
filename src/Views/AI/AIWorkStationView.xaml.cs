/*
 * Code-behind for the AI work station view; it only loads its XAML through InitializeComponent.
 */
using log4net;
using System.Windows;
using System.Windows.Controls;

namespace quant.Views.AI
{
    /// <summary>
    /// AIWorkStationView.xaml
    /// </summary>
    public partial class AIWorkStationView : UserControl
    {

        public AIWorkStationView()
        {
            InitializeComponent();
        }
    }
}
