using System;
using System.Collections.Generic;
using quant.ViewModels.common;

namespace quant.ViewModels
{
    /// <summary>
    /// Supplies the tabs and buttons for the top navigation bar and receives their clicks.
    /// </summary>
    interface ITopNavBar
    {
        /**
         * 获取directive中的Tab信息
         * return: TabModel列表
         */
        List<TabModel> GetNavTabs();

        /**
         * 获取所有按钮信息
         * return: NavButtonModel列表
         */
        List<NavButtonModel> GetNavButtons();

        /**
         * 提供回调，当点击某个Tab时会被调用
         * params index: Tab Index
         */
        void OnNavTabSelect(int tabIndex);

        /**
         * 提供回调，当点击按钮时会被调用
         * params index: Button Index
         */
        void OnNavButtonClick(int buttonIndex);

        /// <summary>
        /// Tells whether the navigation bar accepts clicks.
        /// </summary>
        bool IsNavEnabled();
    }
}
