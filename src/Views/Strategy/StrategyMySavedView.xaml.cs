/*
 * Code-behind for a WPF user control that keeps an items control's width at a whole multiple of
 * 190 pixels. Once loaded, it looks up a grid and an items control by name, sizes the items
 * control, and resizes it again each time the grid's width changes. Right-button presses on list
 * items are marked handled, so they go no further.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace quant.Views.Strategy
{
    /// <summary>
    /// StrategyMySavedView.xaml 的交互逻辑
    /// </summary>
    public partial class StrategyMySavedView : UserControl
    {
        private Grid ContentGrid;
        private ItemsControl ContentControl;

        public StrategyMySavedView()
        {
            InitializeComponent();
            Loaded += StrategyMySavedView_Loaded;
        }

        private void StrategyMySavedView_Loaded(object sender, RoutedEventArgs e)
        {
            ContentGrid = this.FindName("ItemsGrid") as Grid;
            ContentControl = this.FindName("ItemsControl") as ItemsControl;
            ContentGrid.SizeChanged += ContentGrid_SizeChanged;
            RefreshSize();
        }

        void ContentGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                RefreshSize();
            }
        }

        void RefreshSize()
        {
            // Takes the wider of the two controls, subtracts a 40-pixel margin and floors to whole
            // 190-pixel columns, never below zero. For example, a width of 1000 gives
            // floor(960/190) = 5, so 950.
            double width = System.Math.Max(0, (int)System.Math.Floor((((ContentGrid.ActualWidth > ContentControl.ActualWidth ? ContentGrid.ActualWidth : ContentControl.ActualWidth) - 40) / 190))) * 190;
            if (width != ContentControl.Width)
            {
                ContentControl.Width = width;
            }
        }

        private void OnListViewItemPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
