/*
 * Holds the main window's navigation state: fixed left tabs in a top group and a bottom group,
 * merged into leftAllTabs, plus a top bar. The top bar's tabs and buttons come from the selected
 * left tab's view model when it implements ITopNavBar. Selecting a left tab lazily creates its
 * view model, marks the tab selected, refreshes the view model if it is IRefreshable and rebuilds
 * the top bar. Top tab and button commands are forwarded by index to the current view model, which
 * is found by scanning leftAllTabs for the tab whose IsSelected is set.
 */
using quant.Models;
using quant.Utils;
using quant.ViewModels.AI;
using quant.ViewModels.common;
using quant.ViewModels.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace quant.ViewModels
{
    class MainViewModel : ViewModelBase
    {
        #region static

        public static readonly Guid Token = Guid.NewGuid();

        #endregion

        public MainViewModel()
        {
            // init
            leftTopTabs.Add(new TabModel("strategy", "量化策略", "BarChart"));
            leftTopTabs.Add(new TabModel("indicator", "指标公式", "PuzzlePiece"));
            leftTopTabs.Add(new TabModel("BBS", "量化论坛", "CommentOutline"));

            leftBottomTabs.Add(new TabModel("mine", "我", "User"));
            leftBottomTabs.Add(new TabModel("settings", "设置", "Cog"));

            // The concatenation fixes the indices: strategy 0, indicator 1, BBS 2, mine 3,
            // settings 4. ChangeViewModelByIndex indexes this list, and the list must exist before
            // OnLeftTabSelect below iterates it.
            leftAllTabs = leftTopTabs.Concat(leftBottomTabs).ToList();

            // init select
            this.OnLeftTabSelect("strategy");
        }

        #region public property

        /// <summary>
        /// Static, so a single instance is shared by every MainViewModel.
        /// </summary>
        public static PromptViewModel PromptVM = new PromptViewModel();

        List<TabModel> leftTopTabs = new List<TabModel>();
        /// <summary>
        /// Replacing this list, or LeftBottomTabs, does not rebuild leftAllTabs, which all the
        /// selection logic reads.
        /// </summary>
        public List<TabModel> LeftTopTabs
        {
            get { return leftTopTabs; }
            set { leftTopTabs = value; NotifyPropertyChanged("LeftTopTabs"); }
        }

        List<TabModel> leftBottomTabs = new List<TabModel>();
        public List<TabModel> LeftBottomTabs
        {
            get { return leftBottomTabs; }
            set { leftBottomTabs = value; NotifyPropertyChanged("LeftBottomTabs"); }
        }

        List<TabModel> leftAllTabs;
        public List<TabModel> LeftAllTabs
        {
            get { return leftAllTabs; }
            set { leftAllTabs = value; NotifyPropertyChanged("LeftAllTabs"); }
        }

        bool isTopNavEnabled = false;
        public bool IsTopNavEnabled
        {
            get { return isTopNavEnabled; }
            set { isTopNavEnabled = value; NotifyPropertyChanged("IsTopNavEnabled"); }
        }

        // 默认为 -1 则为第一个选中
        int activeTopTabIndex = -1;
        public int ActiveTopTabIndex
        {
            get { return activeTopTabIndex; }
            set { activeTopTabIndex = value; NotifyPropertyChanged("ActiveTopTabIndex"); }
        }

        List<TabModel> topTabs = new List<TabModel>();
        public List<TabModel> TopTabs
        {
            get { return topTabs; }
            set { topTabs = value; NotifyPropertyChanged("TopTabs"); }
        }

        List<NavButtonModel> topButtons = new List<NavButtonModel>();
        public List<NavButtonModel> TopButtons
        {
            get { return topButtons; }
            set { topButtons = value; NotifyPropertyChanged("TopButtons"); }
        }

        #endregion

        #region commands

        public ICommand OnLeftTabSelectCmd { get { return new RelayCommand<string>(this.OnLeftTabSelect); } }
        public ICommand OnTopTabSelectCmd { get { return new RelayCommand<string>(this.OnTopTabSelect); } }
        public ICommand OnTopButtonClickCmd { get { return new RelayCommand<string>(this.OnTopButtonClick); } }

        private void OnLeftTabSelect(string key)
        {
            // One pass selects the matching tab and deselects every other tab. An unknown key
            // leaves every tab deselected.
            for(int index = 0; index < leftAllTabs.Count; index++)
            {
                TabModel model = leftAllTabs[index];
                if (model.Key.Equals(key))
                {
                    // Re-selecting the current tab skips everything here, so there is no refresh
                    // and no top-bar rebuild.
                    if (!model.IsSelected)
                    {
                        // set view model before IsSelected 
                        ChangeViewModelByIndex(index);

                        // select
                        model.IsSelected = true;

                        // refresh if this tab model support refresh by id
                        if(model.ViewModel is IRefreshable)
                        {
                            ((IRefreshable)model.ViewModel).RefreshById(null, false);
                        }

                        // if the view model is ITopNavBar then show top nav bar
                        if(model.ViewModel != null && model.ViewModel is ITopNavBar)
                        {
                            // The top bar's contents are fetched again from the view model each
                            // time its tab becomes selected.
                            ITopNavBar vm = (ITopNavBar)model.ViewModel;
                            this.IsTopNavEnabled = vm.IsNavEnabled();
                            this.TopTabs = vm.GetNavTabs();
                            this.TopButtons = vm.GetNavButtons();

                            // Restores whichever top tab the view model already marks as selected.
                            InitTopTabSelect();
                        }
                        else
                        {
                            // TopTabs and TopButtons keep the previous tab's lists; only the bar
                            // is disabled.
                            this.IsTopNavEnabled = false;
                        }
                    }
                }
                else
                {
                    if (model.IsSelected)
                    {
                        model.IsSelected = false;
                    }
                }
            }
        }

        private void InitTopTabSelect()
        {
            // For example, for tabs [A, B(selected), C] the index is 1. If no tab is selected the
            // index stays -1, and ActiveTopTabIndex is left unchanged.
            int selectedIndex = -1;
            if (topTabs != null)
            {
                for(int index = 0; index < topTabs.Count; index++)
                {
                    if (topTabs[index].IsSelected)
                    {
                        selectedIndex = index;
                        break;
                    }
                }
            }

            if(selectedIndex != -1)
            {
                //新添加的属性必须在 ActiveTopTabIndex 属性设置之前发送命令
                this.NotifyPropertyChanged("MoveTopNavWithoutAnimationOnce");
                ActiveTopTabIndex = selectedIndex;
            }
        }

        private void OnTopTabSelect(string key)
        {
            // Does nothing unless the selected left tab's view model implements ITopNavBar. The
            // key picks the tab, and the view model is told its index.
            ViewModelBase currentModel = GetCurrentViewModel();
            if (currentModel != null && currentModel is ITopNavBar)
            {
                for (int index = 0; index < topTabs.Count; index++)
                {
                    TabModel tab = topTabs[index];
                    if(tab.Key.Equals(key))
                    {
                        // Clicking the already selected top tab does nothing. Otherwise
                        // ActiveTopTabIndex changes before OnNavTabSelect runs.
                        if (!tab.IsSelected)
                        {
                            tab.IsSelected = true;
                            ActiveTopTabIndex = index;
                            ((ITopNavBar)currentModel).OnNavTabSelect(index);
                        }
                    }
                    else
                    {
                        if (tab.IsSelected)
                        {
                            tab.IsSelected = false;
                        }
                    }
                }
            }
        }

        private void OnTopButtonClick(string key)
        {
            ViewModelBase currentModel = GetCurrentViewModel();
            if (currentModel != null && currentModel is ITopNavBar)
            {
                for (int index = 0; index < topButtons.Count; index++)
                {
                    // Buttons are matched by key but reported by position. The loop does not stop,
                    // so duplicate keys report each matching index.
                    if (topButtons[index].Key.Equals(key))
                    {
                        ((ITopNavBar)currentModel).OnNavButtonClick(index);
                    }
                }
            }
        }

        private ViewModelBase GetCurrentViewModel()
        {
            ViewModelBase currentModel = null;
            // The scan stops at the first selected tab even when its view model is null, and then
            // returns null rather than searching further.
            for (int index = 0; index < leftAllTabs.Count; index++)
            {
                TabModel model = leftAllTabs[index];
                if (model.IsSelected)
                {
                    if (model.ViewModel != null)
                    {
                        currentModel = model.ViewModel;
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return currentModel;
        }

        // Set a view model when the tab first selected
        private void ChangeViewModelByIndex(int index)
        {
            TabModel model = leftAllTabs[index];
            // A tab's view model is created once and then reused, so its state survives switching
            // tabs.
            if (model.ViewModel != null) return;

            switch (model.Key)
            {
                case "strategy":
                    model.ViewModel = new Strategy.StrategyMainViewModel();
                    break;
                case "indicator":
                    model.ViewModel = new Indicator.IndicatorMainViewModel();
                    break;
                case "AI":
                    model.ViewModel = new AI.AIMainViewModel();
                    break;
                case "BBS":
                    model.ViewModel = new BBS.BBSMainViewModel();
                    break;
                case "mine":
                    model.ViewModel = new Account.AccountMainViewModel();
                    break;
                case "settings":
                    model.ViewModel = new Settings.SettingsMainViewModel();
                    break;
                // An unknown key leaves ViewModel null. While that tab is selected, the top bar is
                // disabled and GetCurrentViewModel returns null.
                default:
                    model.ViewModel = null;
                    break;
            }
        }

        #endregion
    }
}
