/*
 * Hosts the indicator section: a fixed nav bar with a refresh button and a new-indicator button,
 * and four tabs whose view models are created the first time each tab is selected. Each tab view
 * model subscribes to OnRefresh in its constructor, and the event passes the view model to
 * refresh, so every subscriber compares it with itself. Clicking refresh raises the event for the
 * selected tab. A messenger handler registered under Token lets other code refresh a tab's list
 * ("refresh") or its detail pane ("refresh_detail"), either by tab name or via "current". Tab
 * names are mapped to fixed positions in navTabs, so the list order must not change.
 */
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using quant.ViewModels.common;
using quant.ViewModels.Indicator.common;
using quant.Views.Indicator;
using System;
using System.Collections.Generic;

namespace quant.ViewModels.Indicator
{
    class IndicatorMainViewModel : ViewModelBase, ITopNavBar
    {
        /// <summary>
        /// Created once per process run; only messages sent with this exact token reach the handler
        /// registered in the constructor.
        /// </summary>
        public static readonly Guid Token = Guid.NewGuid();
        /// <summary>
        /// Order matters: OnNavButtonClick treats index 0 as refresh and every other index as
        /// create.
        /// </summary>
        private List<NavButtonModel> navButtons;
        /// <summary>
        /// Positions 0 to 3 must stay market, subscription, published, saved, because
        /// OnNavTabSelect and the messenger handler address tabs by index.
        /// </summary>
        private List<TabModel> navTabs;

        public List<NavButtonModel> GetNavButtons()
        {
            return this.navButtons;
        }
        public List<TabModel> GetNavTabs()
        {
            return this.navTabs;
        }
        public bool IsNavEnabled()
        {
            return true;
        }
        public delegate void RefreshMethod(ViewModelBase vm);
        /// <summary>
        /// Returns the first tab with IsSelected set, or null if none is selected.
        /// </summary>
        public TabModel CurrentTab
        {
            get
            {
                foreach (var item in this.NavTabs)
                {
                    if (item.IsSelected)
                    {
                        return item;
                    }
                }
                return null;
            }
        }
        public event RefreshMethod OnRefresh;
        /// <summary>
        /// Index 0 raises OnRefresh with the selected tab's view model, and only that tab's handler
        /// reacts. Any other index opens the create dialog with this view model as its owner.
        /// </summary>
        public void OnNavButtonClick(int buttonIndex)
        {
            if (buttonIndex is 0)
            {
                foreach (var item in this.NavTabs)
                {
                    if (item.IsSelected)
                    {
                        this.OnRefresh(item.ViewModel);
                        break;
                    }
                }
            }
            else
            {
                IndicatorCreateDialogModel createVM = new IndicatorCreateDialogModel();
                var dialogService = new MvvmDialogs.DialogService();
                dialogService.ShowDialog<IndicatorCreateDialog>(this, createVM);
            }
        }

        /// <summary>
        /// Indexes outside the list are ignored. For example, selecting 2 while 0 is selected
        /// creates tab 2's view model if it is still null, marks tab 2 selected and clears tab 0.
        /// Only indexes 0 to 3 have a view model to create; a higher index would be marked selected
        /// with a null view model.
        /// </summary>
        public void OnNavTabSelect(int tabIndex)
        {
            if (tabIndex >= 0 && this.navTabs != null && tabIndex < this.navTabs.Count)
            {
                for (int i = 0; i < this.navTabs.Count; i++)
                {
                    TabModel tabModel = this.navTabs[i];
                    if (i == tabIndex)
                    {
                        if (tabModel.ViewModel is null)
                        {
                            switch (tabIndex)
                            {
                                case 0:
                                    // Passing this lets the new tab view model subscribe to
                                    // OnRefresh.
                                    tabModel.ViewModel = new IndicatorMarketViewModel(this);
                                    break;
                                case 1:
                                    tabModel.ViewModel = new IndicatorMySubVewModel(this);
                                    break;
                                case 2:
                                    tabModel.ViewModel = new IndicatorMyPublishedViewModel(this);
                                    break;
                                case 3:
                                    tabModel.ViewModel = new IndicatorMySavedViewModel(this);
                                    break;
                            }
                        }
                        tabModel.IsSelected = true;
                    }
                    else if (tabModel.IsSelected)
                    {
                        tabModel.IsSelected = false;
                    }
                }
            }
        }
        public List<TabModel> NavTabs
        {
            get => this.navTabs;
            set
            {
                this.navTabs = value;
                this.NotifyPropertyChanged("CurrentViewModel");
            }
        }
        /// <summary>
        /// The market TabModel is built already selected, but its ViewModel is null until
        /// OnNavTabSelect(0) creates it, so the market view model exists as soon as this
        /// constructor returns.
        /// </summary>
        public IndicatorMainViewModel()
        {
            this.navButtons = new List<NavButtonModel>()
            {
                new NavButtonModel("refresh", "刷新指标公式", "Refresh", true),
                new NavButtonModel("new_indicator","新建指标公式", "Plus", true)
            };
            this.navTabs = new List<TabModel>()
            {
                new TabModel("market", "指标超市", "", true, null),
                new TabModel("subscription", "我的购买", "", false, null),
                new TabModel("published", "我的发布", "", false, null),
                new TabModel("saved", "我的保存", "", false, null)
            };
            this.OnNavTabSelect(0);
            this.RegisterDefaultNotificationMessageWithToken(
                this,
                Token,
                (message) =>
                {
                    // "refresh" expects the content's string form to be a tab name or "current". A
                    // tab that was never opened has a null ViewModel, and an unknown name leaves
                    // refreshVM null; in both cases nothing is raised.
                    if ("refresh".Equals(message.Notification))
                    {
                        ViewModelBase refreshVM = null;
                        switch (message.Content.ToString())
                        {
                            case "current":
                                refreshVM = this.CurrentTab.ViewModel;
                                break;
                            case "market":
                                refreshVM = this.NavTabs[0].ViewModel;
                                break;
                            case "subscription":
                                refreshVM = this.navTabs[1].ViewModel;
                                break;
                            case "published":
                                refreshVM = this.navTabs[2].ViewModel;
                                break;
                            case "saved":
                                refreshVM = this.navTabs[3].ViewModel;
                                break;
                        }
                        if (refreshVM != null && this.OnRefresh != null)
                        {
                            this.OnRefresh(refreshVM);
                        }
                    }
                    else if ("refresh_detail".Equals(message.Notification))
                    {
                        // "refresh_detail" expects JSON such as {"tab":"saved","id":"42"}, which
                        // resolves navTabs[3] and calls RefreshIndicatorById("42"); content of any
                        // other type is ignored.
                        if (message.Content is JToken jtoken)
                        {
                            // The as casts yield null for a view model that is not an
                            // IndicatorTabViewModel, and the null check below skips it.
                            IndicatorTabViewModel refreshVM = null;
                            switch (JSONHelper.GetDataByName<string>(jtoken, "tab"))
                            {
                                case "current":
                                    refreshVM = this.CurrentTab.ViewModel as IndicatorTabViewModel;
                                    break;
                                case "market":
                                    refreshVM = this.NavTabs[0].ViewModel as IndicatorTabViewModel;
                                    break;
                                case "subscription":
                                    refreshVM = this.navTabs[1].ViewModel as IndicatorTabViewModel;
                                    break;
                                case "published":
                                    refreshVM = this.navTabs[2].ViewModel as IndicatorTabViewModel;
                                    break;
                                case "saved":
                                    refreshVM = this.navTabs[3].ViewModel as IndicatorTabViewModel;
                                    break;
                            }
                            if (refreshVM != null)
                            {
                                string indicatorId = JSONHelper.GetDataByName<string>(jtoken, "id");
                                // With no id, the whole detail pane reloads instead of loading one
                                // indicator.
                                if (string.IsNullOrEmpty(indicatorId))
                                {
                                    refreshVM.DetailViewModel.Refresh();
                                }
                                else
                                {
                                    refreshVM.DetailViewModel.RefreshIndicatorById(indicatorId);
                                }
                            }
                        }
                    }
                }
            );
        }
    }
}
