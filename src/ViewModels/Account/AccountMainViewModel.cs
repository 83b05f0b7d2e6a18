/*
 * Drives the account page's top navigation, exposing two tabs and two buttons through ITopNavBar
 * plus a banner for status messages. Selecting a tab creates its view model the first time and
 * reuses it afterwards, leaving that tab alone selected. The refresh button reloads the user and
 * shows a success or failure banner that hides itself after 1.3 seconds. The sign-out button asks
 * for confirmation, then clears the user and sends a logout notification with the main window's
 * token.
 */
using GalaSoft.MvvmLight.Messaging;
using quant.Models;
using quant.ViewModels.common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace quant.ViewModels.Account
{
    class AccountMainViewModel: ViewModelBase, ITopNavBar
    {

        private bool isBannerVisible;
        private String bannerColor;
        private String bannerText;

        private List<TabModel> navTabs;
        private List<NavButtonModel> navButtons;

        public bool IsBannerVisible
        {
            get
            {
                return isBannerVisible;
            }
            set
            {
                isBannerVisible = value;
                NotifyPropertyChanged("IsBannerVisible");
            }
        }
        /// <summary>
        /// Falls back to "Transparent" when no color is set, so bindings get a color name.
        /// </summary>
        public string BannerColor
        {
            get
            {
                if (!string.IsNullOrEmpty(bannerColor))
                {
                    return bannerColor;
                }
                return "Transparent";
            }
            set
            {
                bannerColor = value;
                NotifyPropertyChanged("BannerColor");
            }
        }
        public string BannerText
        {
            get
            {
                return bannerText;
            }
            set
            {
                bannerText = value;
                NotifyPropertyChanged("BannerText");
            }
        }

        public List<NavButtonModel> GetNavButtons()
        {
            return navButtons;
        }

        public List<TabModel> GetNavTabs()
        {
            return navTabs;
        }

        public void OnNavTabSelect(int tabIndex)
        {
            // Out-of-range indices and a null tab list are ignored.
            if (tabIndex >= 0 && navTabs != null && tabIndex < navTabs.Count)
            {
                TabModel tabItem;
                for (int i = 0; i < navTabs.Count; i++)
                {
                    tabItem = navTabs[i];

                    if (i == tabIndex)
                    {
                        if (tabItem.ViewModel == null)
                        {
                            // View models are made by position: index 0 gets account details, 1
                            // the coin top-up, and any other index none.
                            switch (tabIndex)
                            {
                                case 0:
                                    tabItem.ViewModel = new AccountViewModel();
                                    break;
                                case 1:
                                    tabItem.ViewModel = new AccountQCoinViewModel();
                                    break;
                            }

                        }
                        tabItem.IsSelected = true;
                    }
                    else if (tabItem.IsSelected)
                    {
                        tabItem.IsSelected = false;
                    }
                }
            }
        }

        public void OnNavButtonClick(int buttonIndex)
        {
            // Indices follow the button order built in the constructor: 0 refreshes, 1 signs out.
            switch (buttonIndex)
            {
                case 0: // 刷新
                    User.RefreshUser((User data) =>
                    {
                        BannerColor = "#73d2e8";
                        BannerText = "账户信息更新成功，最近一次更新时间为 " + System.DateTime.Now.ToLongTimeString();
                        IsBannerVisible = true;
                        // The banner is hidden again 1300 milliseconds after it appears.
                        Utils.TimerHelper.SetTimeout(() =>
                        {
                            IsBannerVisible = false;
                        }, 1300);
                    }, (String error) =>
                    {
                        BannerColor = "#aaaaaa";
                        BannerText = "账户信息更新失败，请稍后再试。";
                        IsBannerVisible = true;
                        Utils.TimerHelper.SetTimeout(() =>
                        {
                            IsBannerVisible = false;
                        }, 1300);
                    });

                    break;
                case 1: // 登出
                    System.Windows.MessageBoxResult confirmResult = System.Windows.MessageBox.Show("确定退出登录?", "退出登录", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
                    if (confirmResult == System.Windows.MessageBoxResult.Yes)
                    {
                        User.ClearUser();
                        // Runs only on Yes, after the user is cleared.
                        SendDefaultNotificationMessageWithToken("logout_success", null, MainWindowModel.Token);
                    }
                    break;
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
                return this.navTabs;
            }
            set
            {
                this.navTabs = value;
                NotifyPropertyChanged("CurrentViewModel");
            }
        }

        public TabModel CurrentTab
        {
            get
            {
                // Returns the first selected tab, or null when none is selected.
                foreach (TabModel tab in NavTabs)
                {
                    if (tab.IsSelected)
                    {
                        return tab;
                    }
                }
                return null;
            }
        }

        public AccountMainViewModel()
        {
            this.navButtons = new List<NavButtonModel>
            {
                new NavButtonModel("refresh", "刷新账户", "Refresh", true),
                new NavButtonModel("signout", "退出登录", "SignOut", true)
            };

            this.navTabs = new List<TabModel>
            {
                new TabModel("account", "账户信息"),
                new TabModel("qcoin", "金币充值")
            };

            // Selecting tab 0 builds the account details view model at once, so the page opens on
            // that tab.
            this.OnNavTabSelect(0);
        }
    }
}
