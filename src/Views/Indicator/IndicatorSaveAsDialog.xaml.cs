using System.Windows;
using System.Windows.Input;

namespace quant.Views.Indicator
{
    public partial class IndicatorSaveAsDialog : Window
    {
        public IndicatorSaveAsDialog()
        {
            InitializeComponent();
            MouseDown += IndicatorSaveAsDialog_MouseDown;
        }

        void IndicatorSaveAsDialog_MouseDown(object sender, MouseButtonEventArgs e)
        {
            switch (e.ChangedButton)
            {
                // DragMove throws unless the left button is down, so only a left-button press
                // starts a window drag.
                case MouseButton.Left:
                    DragMove(); //窗口拖动
                    break;
            }
        }
    }
}
