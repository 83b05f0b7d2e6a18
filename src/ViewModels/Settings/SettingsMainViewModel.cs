/*
 * Drives the settings screen as a top navigation bar with two tabs, storage and about, and no nav
 * buttons. Tabs are created unselected and without view models. Selecting a tab creates its view
 * model on first use and keeps it, so switching back reuses the same instance. The constructor
 * selects the first tab, and outside refresh requests reach only the selected tab.
 */
using quant.ViewModels.common;
using System.Collections.Generic;

namespace quant.ViewModels.Settings
{
    class SettingsMainViewModel : ViewModelBase, ITopNavBar, IRefreshable
    {
        private List<TabModel> navTabs;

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
            // A negative or out-of-range index, or a missing tab list, is ignored and the current
            // selection stays as it is.
            if(tabIndex >= 0 && navTabs != null && tabIndex < navTabs.Count)
            {
                for (int i = 0; i < navTabs.Count; ++i)
                {
                    TabModel tab = navTabs[i];
                    if (i == tabIndex)
                    {
                        if(tab.ViewModel == null)
                        {
                            // Only indexes 0 and 1 have a view model to create; any further tab
                            // would be selected with a null view model.
                            switch(tabIndex)
                            {
                                case 0:
                                    tab.ViewModel = new SettingsStorageViewModel();
                                    break;
                                case 1:
                                    tab.ViewModel = new SettingsAboutViewModel();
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

        public void OnNavButtonClick(int buttonIndex)
        {

        }

        public bool IsNavEnabled()
        {
            return true;
        }

        public void RefreshById(string id = null, bool isForced = false)
        {
            // Stops at the first selected tab; if that tab's view model does not implement
            // IRefreshable, nothing happens.
            foreach(TabModel tab in navTabs)
            {
                if(tab.IsSelected)
                {
                    if(tab.ViewModel is IRefreshable)
                    {
                        ((IRefreshable)tab.ViewModel).RefreshById();
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
            }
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

        public TabModel CurrentTab
        {
            get
            {
                // Returns the first selected tab, or null when no tab is selected.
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

        private List<NavButtonModel> navButtons;

        public SettingsMainViewModel()
        {
            navButtons = new List<NavButtonModel>();

            navTabs = new List<TabModel>();
            navTabs.Add(new TabModel("storage", "储存空间", "", false, null));
            NavTabs.Add(new TabModel("about", "关于量化大师", "", false, null));
            // Selecting index 0 here creates the storage view model at once, so the screen opens
            // on that tab.
            OnNavTabSelect(0);
        }
    }
}
