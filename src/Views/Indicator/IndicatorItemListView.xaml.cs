/*
 * Drives hover, selection and right-click highlighting for the items of listView by recolouring
 * the Border inside each item's template. Mouse enter and leave, selection changes and the context
 * menu all go through a single colour setter. That setter leaves selected items alone unless told
 * otherwise. A right-clicked item is remembered so it stays highlighted while its context menu is
 * open, and it is reset when the menu closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace quant.Views.Indicator
{
    /// <summary>
    /// IndicatorItemListView.xaml 的交互逻辑
    /// </summary>
    public partial class IndicatorItemListView : UserControl
    {
        public IndicatorItemListView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Item last right-clicked; it stays highlighted until another right click or until the
        /// menu closes.
        /// </summary>
        ListViewItem lastContextMenuCoverItem = null;
        private void OnListViewItemPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marked handled so the item's own handling of the press does not run; the item under
            // the pointer is found by hit-testing instead.
            e.Handled = true;
            if (lastContextMenuCoverItem != null)
            {
                SetListItemColor(lastContextMenuCoverItem, "transparent", "transparent");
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
                SetListItemColor(lastContextMenuCoverItem, "transparent", "transparent");
                lastContextMenuCoverItem = null;
            }
        }
        private void ListViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            SetListItemColor(sender as ListViewItem, "#e0ecf1", "#e0ecf1");
        }

        private void ListViewItem_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the right-clicked item keeps its hover colour, so the menu's target stays
            // marked.
            if (lastContextMenuCoverItem == sender)
            {
                SetListItemColor(lastContextMenuCoverItem, "#e0ecf1", "#e0ecf1");
            }
            else
            {
                SetListItemColor(sender as ListViewItem, "transparent", "transparent");
            }
        }
        private void ListViewItem_Selected(object sender, RoutedEventArgs e)
        {
            SetListItemColor(sender as ListViewItem, "#e0ecf1", "#b3daec", true);
        }
        private void ListViewItem_Unselected(object sender, RoutedEventArgs e)
        {
            SetListItemColor(sender as ListViewItem, "transparent", "transparent", true);
        }
        /// <summary>
        /// Unless ignoreSelection is true, selected items are skipped, so hover and leave never
        /// overwrite the selection colours. Nothing happens if the item is null or its template has
        /// no element named Border.
        /// </summary>
        private void SetListItemColor(ListViewItem item, string backgroundColor, string borderColor, bool ignoreSelection = false)
        {
            if (item != null)
            {
                if (ignoreSelection || !item.IsSelected)
                {
                    if (item.Template.FindName("Border", item) is Border border)
                    {
                        border.Background = Utils.Utils.GetBrushFromString(backgroundColor);
                        border.BorderBrush = Utils.Utils.GetBrushFromString(borderColor);
                    }

                }
            }
        }

        delegate Point GetPositionDelegate(IInputElement element);
        /// <summary>
        /// Returns the first item whose bounds contain the pointer, or -1 when none does; items
        /// without a generated container are skipped.
        /// </summary>
        private int GetCurrentIndex(GetPositionDelegate getPosition)
        {
            int index = -1;
            for (int i = 0; i < listView.Items.Count; ++i)
            {
                ListViewItem item = GetListViewItem(i);
                if (item != null && IsMouseOverTarget(item, getPosition))
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        private ListViewItem GetListViewItem(int index)
        {
            // Returns null until the generator has finished creating containers.
            if (listView.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                return null;

            return listView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        }

        private bool IsMouseOverTarget(Visual target, GetPositionDelegate getPosition)
        {
            // The bounds and the pointer position are both in the item's own coordinates, so no
            // transform is needed.
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            Point mousePos = getPosition((IInputElement)target);
            return bounds.Contains(mousePos);
        }
    }
}
