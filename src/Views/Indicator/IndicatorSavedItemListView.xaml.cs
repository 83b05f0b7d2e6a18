/*
 * Handles the highlight colours of a saved-indicator ListView by writing directly to the Border
 * inside each item's template. Hover, selection and right-click each set colours.
 * lastContextMenuCoverItem remembers the item under the last right-click, so that item keeps its
 * hover colour on mouse leave until the context menu closes and clears it. The item under the
 * pointer is found by scanning the generated containers and testing the mouse position against
 * each one's bounds.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace quant.Views.Indicator
{
    /// <summary>
    /// IndicatorSavedItemListView.xaml 的交互逻辑
    /// </summary>
    public partial class IndicatorSavedItemListView : UserControl
    {
        /// <summary>
        /// Item that was under the pointer at the last right-click; null when none was, or after
        /// the menu has closed.
        /// </summary>
        private ListViewItem lastContextMenuCoverItem = null;

        public IndicatorSavedItemListView()
        {            
            InitializeComponent();
        }


        /// <summary>
        /// Handling the preview event keeps the press from reaching the item's own right-button
        /// handling. The previously covered item is reset before the new one is recorded.
        /// </summary>
        private void OnListViewItemPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {              
            // 被遮标记
            e.Handled = true;

            //取消上一个菜单覆盖后的颜色
            if(lastContextMenuCoverItem != null)
            {                
                SetListItemColor(lastContextMenuCoverItem, "transparent", "transparent");               
            }            

            // GetCurrentIndex returns -1 when no item is under the pointer, and ContainerFromIndex
            // then yields null, which clears the field.
            lastContextMenuCoverItem = GetListViewItem(GetCurrentIndex(e.GetPosition));
        }

        private void ListView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        private void ListView_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            // Resets the covered item to transparent; a selected item keeps its colours, because
            // SetListItemColor skips it without ignoreSelection.
            if(lastContextMenuCoverItem != null)
            {
                SetListItemColor(lastContextMenuCoverItem, "transparent", "transparent");
                lastContextMenuCoverItem = null;
            }
        }

        /// <summary>
        /// 悬浮颜色
        /// </summary>
        private void ListViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            SetListItemColor(sender as ListViewItem, "#e0ecf1", "#e0ecf1");
        }
        /// <summary>
        /// 离开颜色
        /// </summary>
        private void ListViewItem_MouseLeave(object sender, MouseEventArgs e)
        {            
            // When the pointer leaves the item whose context menu is open, the hover colour is
            // reapplied instead of being cleared.
            if(lastContextMenuCoverItem == sender)
            {
                SetListItemColor(lastContextMenuCoverItem, "#e0ecf1", "#e0ecf1");
                return;
            }

            SetListItemColor(sender as ListViewItem, "transparent", "transparent");
        }
        /// <summary>
        /// 选中指标颜色
        /// </summary>
        private void ListViewItem_Selected(object sender, RoutedEventArgs e)
        {
            // ignoreSelection is needed because IsSelected is already true when Selected fires,
            // and SetListItemColor would otherwise skip the item.
            SetListItemColor(sender as ListViewItem, "#e0ecf1", "#b3daec", true);
        }
        /// <summary>
        /// 取消选中指标颜色
        /// </summary>
        private void ListViewItem_Unselected(object sender, RoutedEventArgs e)
        {
            SetListItemColor(sender as ListViewItem, "transparent", "transparent", true);
        }

        // 设置指标条目背景和边框色
        private void SetListItemColor(ListViewItem item, string backgroundColor, string borderColor, bool ignoreSelection = false)
        {
            // Selected items keep their selection colours through hover and leave unless
            // ignoreSelection is true; a null item, or a template with no part named Border, is
            // skipped.
            if(item != null && (!item.IsSelected || ignoreSelection))
            {
                Border border;
                if ((border = item.Template.FindName("Border", item) as Border) != null)
                {
                    border.Background = Utils.Utils.GetBrushFromString(backgroundColor);
                    border.BorderBrush = Utils.Utils.GetBrushFromString(borderColor);
                }
            }
        }

        /// <summary>
        /// 获取鼠标选中的指标索引
        /// </summary>
        private int GetCurrentIndex(GetPositionDelegate getPosition)
        {
            int index = -1;
            // Linear scan that returns the first item whose bounds contain the pointer, or -1 when
            // none does, for example after a click on empty space below the last item.
            for(int i = 0; i < this.listView.Items.Count; i++)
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

        /// <summary>
        /// 根据索引获取listView条目元素
        /// </summary>
        private ListViewItem GetListViewItem(int index)
        {
            // Until the containers are generated no item can be found, so every index yields null
            // and GetCurrentIndex returns -1.
            if(this.listView.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                return null;
            }

            return this.listView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        }

        private bool IsMouseOverTarget(Visual target, GetPositionDelegate getPosition)
        {
            // Bounds are in the item's own coordinates, and the pointer position is taken relative
            // to the same item, so the two can be compared directly.
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            Point mousePos = getPosition((IInputElement)target);
            return bounds.Contains(mousePos);
        }


        /// <summary>
        /// Same shape as MouseEventArgs.GetPosition, which lets the hit test ask for the pointer
        /// position relative to any element.
        /// </summary>
        private delegate Point GetPositionDelegate(IInputElement element);
    }
}
