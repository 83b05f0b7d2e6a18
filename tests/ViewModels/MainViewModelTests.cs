/*
 * Checks the main window's navigation: which left tab is active at start, which top tabs and
 * buttons each left tab brings, and how a top tab command reaches the strategy section's current
 * view. The constructor sets a user with no purchases before each test.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.ViewModels;
using quant.ViewModels.Strategy;
using Xunit;

namespace quant.Tests.ViewModels
{
    [Collection("User")]
    public class MainViewModelTests
    {
        public MainViewModelTests()
        {
            User.SetUser(JObject.Parse("{user: {name: 'tester'}, purchased: {}}"));
        }

        [Fact]
        public void TheStrategyTabIsSelectedAtStartWithItsTabsAndButtonsOnTop()
        {
            var main = new MainViewModel();

            Assert.Equal(new[] { "strategy" }, main.LeftAllTabs.Where(t => t.IsSelected).Select(t => t.Key));
            Assert.True(main.IsTopNavEnabled);
            Assert.Equal(new[] { "market", "subscription", "published", "saved" }, main.TopTabs.Select(t => t.Key));
            Assert.Equal(0, main.ActiveTopTabIndex);
            Assert.Equal(new[] { "refresh", "new_indicator" }, main.TopButtons.Select(b => b.Key));
        }

        [Fact]
        public void ATopTabReachesTheSectionAndALeftTabSwapsTheTopBar()
        {
            var main = new MainViewModel();
            // Selecting a top tab by key sets its index and also switches the strategy section's
            // current tab.
            main.OnTopTabSelectCmd.Execute("saved");
            Assert.Equal(3, main.ActiveTopTabIndex);
            var strategy = (StrategyMainViewModel)main.LeftAllTabs[0].ViewModel;
            Assert.IsType<StrategyMySavedViewModel>(strategy.CurrentTab.ViewModel);

            main.OnLeftTabSelectCmd.Execute("mine");
            Assert.Equal(new[] { "mine" }, main.LeftAllTabs.Where(t => t.IsSelected).Select(t => t.Key));
            Assert.Equal(new[] { "account", "qcoin" }, main.TopTabs.Select(t => t.Key));
            // Switching left tabs resets the top tab index to 0.
            Assert.Equal(0, main.ActiveTopTabIndex);

            main.OnLeftTabSelectCmd.Execute("BBS");
            // The BBS tab has no top bar, so top navigation is turned off.
            Assert.False(main.IsTopNavEnabled);
        }
    }
}
