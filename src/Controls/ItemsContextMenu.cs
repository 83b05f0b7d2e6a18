/*
 * A ContextMenu whose entries come from MenuDataList, a list of ItemsContextMenuData, with
 * ActionData carried alongside for the template to bind to. The template must contain an
 * ItemsControl named "ContextMenu", and its DataContext is set to the menu itself so that template
 * bindings can reach both properties. Each time the menu opens, every entry's OpeningAction runs
 * with the entry and the menu's DataContext, so entries can adjust themselves before they are
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace quant.Controls
{
    internal class ItemsContextMenu : ContextMenu
    {
        public static readonly DependencyProperty ActionDataProperty = DependencyProperty.Register("ActionData", typeof(Object), typeof(ItemsContextMenu));

        public static readonly DependencyProperty MenuDataListProperty = DependencyProperty.Register("MenuDataList", typeof(Object), typeof(ItemsContextMenu));

        private ItemsControl contextMenu;

        static ItemsContextMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ItemsContextMenu), new FrameworkPropertyMetadata(typeof(ItemsContextMenu)));
        }

        public IEnumerable<ItemsContextMenuData> MenuDataList {
            get { return GetValue(MenuDataListProperty) as IEnumerable<ItemsContextMenuData>; }
            set { SetValue(MenuDataListProperty, value); } 
        }

        public object ActionData {
            get { return GetValue(ActionDataProperty); }
            set { SetValue(ActionDataProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A direct cast, so the named part must be an ItemsControl.
            contextMenu = (ItemsControl)GetTemplateChild("ContextMenu");
            contextMenu.DataContext = this;

            this.Opened += ItemsContextMenu_Opened;
            this.Closed += ItemsContextMenu_Closed;
        }

        private void ItemsContextMenu_Closed(object sender, RoutedEventArgs e)
        {
        }

        private void ItemsContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // A null or empty list skips the loop, and null entries or entries without an
            // OpeningAction are passed over.
            if(MenuDataList != null && MenuDataList?.Count() > 0)
            {
                foreach (var item in MenuDataList)
                {
                    if(item!= null && item.OpeningAction != null)
                    {
                        item.OpeningAction?.Invoke(item, this.DataContext);
                    }
                }
            }
        }
    }
}
