/*
 * Highlights list rows by painting the Border inside each ListViewItem template, with one set of
 * colors for hover and another for selection. A right-click remembers the row under the mouse, and
 * mouse-leave keeps that row in the hover color while its context menu is open. The remembered row
 * is cleared when the menu closes or another right-click lands. Rows are found by walking the
 * generated containers and hit-testing each one against the mouse position.
 */
using quant.ViewModels.Strategy;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace quant.Views.Strategy
{
    /// <summary>
    /// StrategyItemListView.xaml 的交互逻辑
    /// </summary>
    public partial class StrategyItemListView : UserControl
    {
        /// <summary>
        /// Matches MouseButtonEventArgs.GetPosition, so hit tests use the event's mouse position
        /// relative to each row.
        /// </summary>
        private delegate Point GetPositionDelegate(IInputElement element);
        private ListViewItem lastContextMenuCoverItem;

        public StrategyItemListView()
        {
            InitializeComponent();
        }

        private void OnListViewItemPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the right press handled so neither the row nor the list processes it further.
            e.Handled = true;
            if (lastContextMenuCoverItem != null)
            {
                // Clears the row remembered from the previous right-click before remembering a new
                // one.
                SetListItemColor(lastContextMenuCoverItem, "transparent", "transparent", false);
            }
            lastContextMenuCoverItem = GetListViewItem(GetCurrentIndex(e.GetPosition));
        }

        private void ListView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        private void ListView_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            if (lastContextMenuCoverItem != null)
            {
                // Passes false so a selected remembered row keeps its selection colors.
                SetListItemColor(lastContextMenuCoverItem, "transparent", "transparent", false);
                lastContextMenuCoverItem = null;
            }
        }

        private void ListViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // Selected rows keep their selection colors, because ignoreSelection defaults to
            // false.
            SetListItemColor(sender as ListViewItem, "#e0ecf1", "#e0ecf1");
        }

        private void ListViewItem_MouseLeave(object sender, MouseEventArgs e)
        {
            if (lastContextMenuCoverItem != null)
            {
                // While a right-clicked row is remembered, that row is repainted with the hover
                // color instead of clearing the row being left.
                SetListItemColor(lastContextMenuCoverItem, "#e0ecf1", "#e0ecf1");
            }
            else
            {
                SetListItemColor(sender as ListViewItem, "transparent", "transparent");
            }
        }

        private void ListViewItem_Selected(object sender, RoutedEventArgs e)
        {
            // IsSelected is already true when Selected fires, so ignoreSelection must be true or
            // the guard would skip the row.
            SetListItemColor(sender as ListViewItem, "#e0ecf1", "#b3daec", true);
        }

        private void ListViewItem_Unselected(object sender, RoutedEventArgs e)
        {
            SetListItemColor(sender as ListViewItem, "transparent", "transparent", true);
        }

        private void SetListItemColor(ListViewItem item, string backgroundColor, string borderColor, bool ignoreSelection = false)
        {
            // The | operator binds tighter than &&, so this reads item != null &&
            // (!item.IsSelected | ignoreSelection). A selected row is only repainted when
            // ignoreSelection is true.
            if (item != null && !item.IsSelected | ignoreSelection)
            {
                // Relies on the row template having an element named "Border"; without one,
                // nothing is painted.
                var border = item.Template.FindName("Border", item) as Border;
                if (border != null)
                {
                    border.Background = Utils.Utils.GetBrushFromString(backgroundColor);
                    border.BorderBrush = Utils.Utils.GetBrushFromString(borderColor);
                }
            }
        }

        private int GetCurrentIndex(GetPositionDelegate getPosition)
        {
            // Returns the index of the first row whose bounds contain the mouse, or -1 when none
            // does.
            int index = -1;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                ListViewItem item = this.GetListViewItem(i);
                if (item != null && this.IsMouseOverTarget(item, getPosition))
                {
                    index = i;
                    break;
                }
            }
            return index;
        }


        private ListViewItem GetListViewItem(int index)
        {
            // No row is returned until the list has generated its containers.
            if (listView.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                return null;
            }

            return listView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        }

        private bool IsMouseOverTarget(Visual target, GetPositionDelegate getPosition)
        {
            // GetDescendantBounds is in the target's own coordinates, which matches a position
            // taken relative to the same target.
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            Point mousePos = getPosition((IInputElement)target);
            return bounds.Contains(mousePos);
        }
    }
}
