/*
 * Runs the strategy section's top navigation: four tabs whose view models are created only on
 * first selection, plus a refresh button and a create button. Selecting a valid tab builds its
 * view model with this object as parent, then marks that tab selected and every other tab
 * unselected. The refresh button and "refresh" messages received under Token both pass a tab's
 * view model to OnRefresh subscribers, and the create button opens a dialog. The constructor
 * selects tab 0, so the market tab's view model exists from the start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using MvvmDialogs;
using quant.Utils;
using quant.ViewModels.common;
using quant.Views.Strategy;

namespace quant.ViewModels.Strategy
{
    class StrategyMainViewModel : ViewModelBase, ITopNavBar
    {
        // token
        public static readonly Guid Token = Guid.NewGuid();

        // nav button
        private List<NavButtonModel> navButtons;

        // nav tab
        private List<TabModel> navTabs;

        // refresh event
        public delegate void RefreshMethod(ViewModelBase vm);
        /// <summary>
        /// Raised only when at least one handler is attached; it carries the view model of the tab
        /// to reload.
        /// </summary>
        public event RefreshMethod OnRefresh;

        // interface
        public List<TabModel> GetNavTabs()
        {
            return navTabs;
        }

        public List<NavButtonModel> GetNavButtons()
        {
            return navButtons;
        }

        public void OnNavTabSelect(int tabIndex)
        {
            // A negative or too-large index, or a null tab list, makes the call do nothing and
            // keeps the current selection.
            if (tabIndex >= 0 && navTabs != null && tabIndex < navTabs.Count)
            {
                for (int i = 0; i < navTabs.Count; i++)
                {
                    TabModel tab = navTabs[i];

                    if (i == tabIndex)
                    {
                        // Lazy creation: a tab's view model is built on first selection and then
                        // reused, so its state survives switching tabs.
                        if (tab.ViewModel == null)
                        {
                            // Cases 0 to 3 must match the order of navTabs built in the
                            // constructor; any other index leaves the view model null.
                            switch (tabIndex)
                            {
                                case 0:
                                    tab.ViewModel = new StrategyMarketViewModel(this);
                                    break;
                                case 1:
                                    tab.ViewModel = new StrategyMySubViewModel(this);
                                    break;
                                case 2:
                                    tab.ViewModel = new StrategyMyPublishedViewModel(this);
                                    break;
                                case 3:
                                    tab.ViewModel = new StrategyMySavedViewModel(this);
                                    break;
                            }
                        }
                        tab.IsSelected = true;
                    }
                    else
                    {
                        // Only tabs that are currently selected are written, so unselected tabs
                        // get no redundant assignment.
                        if (tab.IsSelected)
                        {
                            tab.IsSelected = false;
                        }
                    }
                }
            }
        }

        public void OnNavButtonClick(int buttonIndex)
        {
            // refresh
            if (buttonIndex == 0)
            {
                // With subscribers present, the first selected tab's view model is passed and the
                // method returns at once.
                if (OnRefresh != null)
                {
                    foreach (TabModel tab in this.NavTabs)
                    {
                        if (tab.IsSelected)
                        {
                            OnRefresh(tab.ViewModel);
                            return;
                        }
                    }
                }
            }
            // new
            else if (buttonIndex == 1)
            {
                // Each click builds a new dialog view model and DialogService, passing this view
                // model as the dialog's owner.
                StrategyCreateDialogModel dialogViewModel = new StrategyCreateDialogModel();
                IDialogService dialogService = new DialogService();
				
                dialogService.ShowDialog<StrategyCreateDialog>(this, dialogViewModel);
            }
        }

        public bool IsNavEnabled()
        {
            return true;
        }

        public List<TabModel> NavTabs
        {
            get { return navTabs; }
            set
            {
                navTabs = value;
                this.NotifyPropertyChanged("CurrentViewModel");
            }
        }

        public TabModel CurrentTab
        {
            get
            {
                // Returns the first tab with IsSelected set, or null when no tab is selected.
                foreach (TabModel tab in this.NavTabs)
                {
                    if (tab.IsSelected)
                    {
                        return tab;
                    }
                }
                return null;
            }
        }

        public StrategyMainViewModel()
        {
            // nav button
            navButtons = new List<NavButtonModel>(){
                new NavButtonModel("refresh","刷新策略","Refresh",true),
                new NavButtonModel("new_indicator","新建策略","Plus",true)
            };

            // nav tab
            navTabs = new List<TabModel>(){
                new TabModel("market","策略超市",""),
                new TabModel("subscription","我的订阅","",false),
                new TabModel("published","我的发布","",false),
                new TabModel("saved","我的保存","",false)
            };

            // Selecting the first tab here builds its view model during construction.
            OnNavTabSelect(0); 

            // receive refresh request from other panels
            base.RegisterDefaultNotificationMessageWithToken(this, Token, (message) => {
                // Other notifications on this token are ignored; a "refresh" one is cast to
                // GenericMessage<object>, and its content names the target tab.
                if ("refresh".Equals(message.Notification))
                {
                    ViewModelBase vm = null;

                    // For example, content "subscription" picks navTabs[1]; an unknown name, or a
                    // tab never opened, leaves vm null and no refresh happens.
                    switch (((GenericMessage<object>)message).Content.ToString())
                    {
                        case "current":
                            vm = CurrentTab.ViewModel;
                            break;
                        case "market":
                            vm = NavTabs[0].ViewModel;
                            break;
                        case "subscription":
                            vm = navTabs[1].ViewModel;
                            break;
                        case "published":
                            vm = navTabs[2].ViewModel;
                            break;
                        case "saved":
                            vm = navTabs[3].ViewModel;
                            break;
                    }

                    if (vm != null && OnRefresh != null)
                    {
                        OnRefresh(vm);
                    }
                }
            });
        }
    }
}
