/*
 * Runs the top navigation for the AI section, which has two tabs: "my projects" and environment
 * configuration. The constructor builds the tab list and selects the first tab. Selecting a tab
 * creates that tab's view model the first time it is chosen and keeps it for later selections.
 * Clicking the refresh button passes the selected tab's view model to the OnRefresh subscribers.
 * The constructor also registers a listener for notification messages sent with the shared static
 * Token.
 */
using quant.Models;
using quant.ViewModels.common;
using quant.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace quant.ViewModels.AI
{
    class AIMainViewModel : ViewModelBase, ITopNavBar
    {
        /// <summary>
        /// The constructor leaves this list empty.
        /// </summary>
        private List<NavButtonModel> navButtons;
        /// <summary>
        /// Position matters: OnNavTabSelect picks the view model type from the tab's index, 0 or 1.
        /// </summary>
        private List<TabModel> navTabs;
        public List<TabModel> GetNavTabs()
        {
            return navTabs;
        }
        public List<NavButtonModel> GetNavButtons()
        {
            return navButtons;
        }

        /// <summary>
        /// A negative index, an index past the end, or a null list is ignored. Indexes above 1 get
        /// selected but receive no view model. Example: calling with 1 after 0 gives tab 1 an
        /// AIEnvironmentViewModel and clears the selection on tab 0.
        /// </summary>
        public void OnNavTabSelect(int tabIndex)
        {
            if (tabIndex >= 0 && navTabs != null && tabIndex < navTabs.Count)
            {
                for (int i=0; i<navTabs.Count; i++)
                {
                    TabModel tab = navTabs[i];
                    if (i == tabIndex)
                    {
                        if (tab.ViewModel == null)
                        {
                            switch (tabIndex)
                            {
                                case 0://我的项目
                                    tab.ViewModel = new AIMyModelViewModel();
                                    break;
                                case 1://环境配置管理
                                    tab.ViewModel = new AIEnvironmentViewModel();
                                    break;
                            }
                        }
                        tab.IsSelected = true;
                    }
                    else if (tab.IsSelected)
                    {
                        tab.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Only button index 0 does anything. It refreshes the first selected tab and then stops.
        /// Nothing happens when there are no subscribers or no tab is selected.
        /// </summary>
        public void OnNavButtonClick(int buttonIndex)
        {
            if (buttonIndex == 0)
            {//刷新
                if (OnRefresh != null)
                {
                    foreach (var tab in NavTabs)
                    {
                        if (tab.IsSelected)
                        {
                            OnRefresh(tab.ViewModel);
                            return;
                        }
                    }
                }
            }
        }

        public bool IsNavEnabled()
        {
            return true;
        }

        public List<TabModel> NavTabs
        {
            get
            {
                return navTabs;
            }
            set
            {
                navTabs = value;
                NotifyPropertyChanged("CurrentViewModel");
            }
        }

        /// <summary>
        /// Returns the first selected tab, or null if none is selected; NavTabs must not be null.
        /// </summary>
        public TabModel CurrentTab
        {
            get
            {
                foreach (var tab in NavTabs)
                {
                    if (tab.IsSelected)
                    {
                        return tab;
                    }
                }
                return null;
            }
        }

        public AIMainViewModel()
        {
            navButtons = new List<NavButtonModel>();
            navTabs = new List<TabModel>()
            {
                new TabModel("mymodel", "我的项目", "", true, null),
                new TabModel("environment", "环境配置", "", false, null)
            };

            // Selecting tab 0 here creates its view model at once.
            OnNavTabSelect(0);

            // Messages reach this listener only when they are sent with AIMainViewModel.Token.
            RegisterDefaultNotificationMessageWithToken(this, Token,
                message =>
                {
                    if ("refresh".Equals(message.Notification))
                    {
                        ViewModelBase vm = null;
                        string tabName = message.Content.ToString();
                        if (vm != null && OnRefresh != null)
                        {
                            OnRefresh(vm);
                        }
                    }
                });
        }

        #region Event & Delegate
        public event RefreshMethod OnRefresh;
        /// <summary>
        /// The value is created once per process and shared by every instance.
        /// </summary>
        public static readonly Guid Token = Guid.NewGuid();
        public delegate void RefreshMethod(ViewModelBase vm);
        #endregion
    }
}
