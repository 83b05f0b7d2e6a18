/*
 * End-to-end tests of the strategy workflow: market filtering and paging, saving and deleting,
 * save-as, backtests, publish settings and subscriptions. Save and Publish build a strategy and
 * its publish settings as the editor and the publish dialog do. They read the new ids out of the
 * JSON replies, so a test can set up strategies under another signed-in user before switching to
 * the default one. Server calls go through Reply or Refusal, and view models that load
 * asynchronously are awaited with Until.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.ViewModels;
using quant.ViewModels.common;
using quant.ViewModels.Strategy;
using Xunit;
using static quant.Tests.Jobs.Job;

namespace quant.Tests.Jobs
{
    [Collection("User")]
    public class StrategyJobTests
    {
        /// <summary>Saves a new strategy of that type and name as the user signed in; its id.</summary>
        private static string Save(string type, string name)
        {
            StrategyData strategy = StrategyData.CreateStrategyByType(type);
            strategy.StrategyName = name;
            // The reply nests the new id under strategy.id.
            return (string)Reply(StrategyModel.SaveStrategy(strategy.ToJSON()))["strategy"]["id"];
        }

        /// <summary>Publishes the user's strategy with the settings that the publish dialog sends; the published id.</summary>
        private static string Publish(string id, string name, int qcoin)
        {
            // These five keys are the publish dialog's settings; invisible false keeps the
            // strategy visible in the market.
            var settings = new JObject { { "name", name }, { "description", "" }, { "qcoin", qcoin }, { "points", 0 }, { "invisible", false } };
            // The published id comes from strategy_id, and callers use it, not the saved id, for
            // market and subscription calls.
            return (string)Reply(StrategyModel.PublishStrategy(id, settings))["strategy_id"];
        }

        [Fact]
        public void TheMarketListsTheTypeFilteredForAndItsSecondPage()
        {
            SignIn("rounds", "调仓达人");
            // 21 strategies are published, so the filtered list fills a 20-item first page and
            // leaves one for the second.
            for (int i = 0; i < 21; i++)
                Publish(Save("round", "调仓" + i), "调仓达人 - 调仓" + i, 0);

            SignIn();
            var market = new StrategyMarketViewModel(new StrategyMainViewModel());
            StrategyItemListViewModel list = market.MarketListViewModel;
            Until(() => list.ItemModelList.Count > 0);
            // The current list object is kept so the wait can see the filter replace it with a new
            // one.
            var all = list.ItemModelList;
            market.FilterChangeCmd.Execute(new List<int> { 2, 0 });   // 定期调仓策略, 智能排序
            Until(() => list.ItemModelList != all);
            // The first page holds 20 of the 21.
            Assert.Equal(20, list.ItemModelList.Count);

            // Signed out, the next page and a new list are refused: both stop loading, and the page is asked again.
            User.ClearUser();
            // The prompt title is cleared first, so the wait only succeeds when this fetch sets
            // the sign-in prompt anew.
            MainViewModel.PromptVM.Title = null;
            list.FetchMoreDataCmd.Execute(null);
            Until(() => MainViewModel.PromptVM.Title == "请先登录");
            var refused = new StrategyItemListViewModel("market");
            Until(() => refused.IsNotLoading);
            SignIn();
            list.FetchMoreDataCmd.Execute(null);
            // After signing in again, the same fetch succeeds and appends the one remaining
            // strategy.
            Until(() => list.ItemModelList.Count == 21);
            // Every item, both pages included, is of the filtered type.
            Assert.All(list.ItemModelList, item => Assert.Equal("round", item.Strategy.StrategyType));

            // Subscribed, the second page's strategy comes first: the next page is asked anew, not taken from before.
            string moved = list.ItemModelList[20].Id;
            // After the subscription, the refiltered first page has the moved strategy at its
            // head.
            Reply(StrategyModel.SubscribeStrategyById(moved, "round"));
            market.FilterChangeCmd.Execute(new List<int> { 2, 0 });
            Until(() => list.ItemModelList.Count == 20 && list.ItemModelList[0].Id == moved);
            list.FetchMoreDataCmd.Execute(null);
            Until(() => list.ItemModelList.Count == 21);
            // Had the next page been reused from before, an item already on the new first page
            // would repeat; 21 distinct ids show it was fetched anew.
            Assert.Equal(21, list.ItemModelList.Select(item => item.Id).Distinct().Count());
        }

        [Fact]
        public void ASavedSignalStrategyIsListedOpensAgainAndIsDeleted()
        {
            SignIn();
            string id = Save("signal", "均线突破");

            var saved = new StrategyMySavedViewModel(new StrategyMainViewModel());
            // A non-null StrategyList marks the first load as done.
            Until(() => saved.StrategyList != null);
            Assert.Contains(saved.StrategyList, item => item.StrategyId == id);

            StrategyData strategy = Reply<StrategyData>((ok, fail) => StrategyModel.GetRuleById(id, ok, fail));
            // GetRuleById returns the subclass for the saved type, SignalStrategyData for signal.
            Assert.IsType<SignalStrategyData>(strategy);
            Assert.Equal("均线突破", strategy.StrategyName);

            Reply(StrategyModel.RemoveStrategyById(id));
            // Refresh replaces StrategyList, so the old reference shows when the reload is done.
            var before = saved.StrategyList;
            saved.RefreshCmd.Execute(null);
            Until(() => saved.StrategyList != before);
            Assert.DoesNotContain(saved.StrategyList, item => item.StrategyId == id);
        }

        [Fact]
        public void SaveAsSavesTheRuleAnewUnderTheNameThatTheDialogTakes()
        {
            SignIn();
            string id = Save("round", "轮动");
            JToken rule = Reply<StrategyData>((ok, fail) => StrategyModel.GetRuleById(id, ok, fail)).ToJSON();
            // Removing strategy_id makes the save create a new strategy, and the original is
            // checked unchanged at the end.
            rule["strategy_id"].Parent.Remove();

            var dialog = new StrategySaveAsDialogModel(new PromptViewModel(), rule, null);
            dialog.Name = "轮动/副本";   // refused: only letters, digits and Chinese
            // A refused name leaves the previous name in place.
            Assert.Equal("轮动", dialog.Name);
            dialog.Name = "轮动副本";

            // What the dialog's confirm (a command of its Window, which Mono cannot load) sends.
            rule["name"] = dialog.Name;
            JToken copy = Reply(StrategyModel.SaveStrategy(rule, false))["strategy"];
            Assert.NotEqual(id, (string)copy["id"]);
            Assert.Equal("轮动副本", (string)copy["name"]);
            // The original still has its name, so saving the copy did not touch it.
            Assert.Equal("轮动", Reply<StrategyData>((ok, fail) => StrategyModel.GetRuleById(id, ok, fail)).StrategyName);
        }

        [Fact]
        public void ABacktestShowsItsSummaryReportPositionsOrdersAndGainLoss()
        {
            SignIn();
            StrategyData strategy = StrategyData.CreateStrategyByType("signal");
            strategy.StrategyName = "回测";
            JToken rule = strategy.ToJSON();
            // The rule is saved with temp set to true and a start and end time in Unix seconds.
            rule["temp"] = true;
            rule["start_time"] = 1483358400;   // 2017-01-02 12:00 UTC
            rule["end_time"] = 1514894400;     // 2018-01-02 12:00 UTC
            string id = (string)Reply(StrategyModel.SaveStrategy(rule, true))["strategy"]["id"];

            // The detail's progress poll (on the UI thread) in the test's hands: pending, then done.
            JToken summary = Reply(StrategyModel.GetStrategyBacktestSummary(id));
            Assert.Equal("PENDING", (string)summary["state"]);
            // The summary first reports PENDING and a backtesting key, and one progress request
            // for that key returns SUCCESS.
            Assert.Equal("SUCCESS", (string)Reply(StrategyModel.GetBacktestProgress((string)summary["backtesting_key"], false))["state"]);

            // The window builds the detail view model for the id; its header, report and tabs each
            // load and are awaited separately.
            StrategyDetailViewModel detail = new StrategyBacktestWindowModel(id).DetailVM;
            Until(() => detail.IsSuccessful);
            Assert.Equal("回测", detail.HeaderViewModel.Name);
            Until(() => detail.ReportViewModel.IsSuccessful);
            Assert.Equal("2017年1月2日", detail.ReportViewModel.StartTimeInDay);
            Assert.Equal("2018年1月2日", detail.ReportViewModel.EndTimeInDay);
            // Returns of 0 fit a backtest with no trades, as the empty orders and gain-loss lists
            // below show.
            Assert.Equal(0, detail.ReportViewModel.Returns);

            StrategyDetailTabsViewModel tabs = detail.TabsViewModel;
            Until(() => tabs.PositionViewModel.IsSuccessful);
            Assert.Single(tabs.PositionViewModel.StockItems);   // 现金 100%
            // Each tab is selected before its view model is awaited.
            tabs.SelectedTabIndex = 1;
            Until(() => tabs.TransactionViewModel.IsSuccessful);
            Assert.Empty(tabs.TransactionViewModel.StockList);
            tabs.SelectedTabIndex = 2;
            Until(() => tabs.ProfitAndLossViewModel.IsSuccessful);
            Assert.Empty(tabs.ProfitAndLossViewModel.StockList);
        }

        [Fact]
        public void APublishedStrategyIsListedAndItsSettingsChangeTheListing()
        {
            // SignIn returns the user, whose id is needed to change the account below.
            User me = SignIn("publisher", "发布者");
            string id = Publish(Save("signal", "趋势"), "发布者 - 趋势", 100);
            var published = new StrategyItemListViewModel("my_published");
            Until(() => published.ItemModelList.Any(item => item.Id == id));

            var hide = new JObject { { "name", "发布者 - 隐藏的趋势" }, { "description", "" }, { "qcoin", 100 }, { "points", 0 }, { "invisible", true } };
            // An ordinary account is refused with the VIP message. The refused attempt sends a
            // deep clone, leaving hide as built for the retry.
            Assert.Equal("私募VIP才能隐藏策略", Refusal(StrategyModel.UpdatePublishedStrategyById(id, (JObject)hide.DeepClone())));
            // The test server grants the account a quant.simu membership that has not expired,
            // which lets the retry through.
            ServerFixture.Server.SetAccount(me.UserId, 0, 0, JArray.Parse("[{name: 'quant.simu', expired_at: '2099-01-01T00:00:00.000Z'}]"));
            Reply(StrategyModel.UpdatePublishedStrategyById(id, hide));

            published.Refresh();
            // The new name in the published list shows the settings were applied.
            Until(() => published.ItemModelList.Any(item => item.Id == id && item.Strategy.StrategyName == "发布者 - 隐藏的趋势"));
            SignIn();
            JObject filter = JObject.Parse("{strategy_type: 'signal', orderby: 'auto'}");
            // As the default user, the invisible strategy is missing from the signal leaderboard.
            Assert.DoesNotContain(Reply<List<PublishedStrategyItem>>((ok, fail) => StrategyModel.GetLeaderboardStrategies(filter, ok, fail)), item => item.Id == id);
        }

        [Fact]
        public void AnotherUsersFreeStrategyIsSubscribedAndUnsubscribedAndAPaidOneRefused()
        {
            SignIn("author", "作者");
            string free = Publish(Save("signal", "免费"), "作者 - 免费", 0);
            string paid = Publish(Save("signal", "收费"), "作者 - 收费", 100);

            SignIn();
            Reply(StrategyModel.SubscribeStrategyById(free, "signal"));
            var subscribed = new StrategyItemListViewModel("my_subscribed");
            Until(() => subscribed.ItemModelList.Any(item => item.Id == free));
            // A subscription shows in the summary as subscribe.expired_at.
            Assert.NotNull(Reply(StrategyModel.GetStrategyBacktestSummary(free))["subscribe"]["expired_at"]);
            // The paid strategy is refused for insufficient balance.
            Assert.Equal("余额不足，未能支付", Refusal(StrategyModel.SubscribeStrategyById(paid, "signal")));

            Reply(StrategyModel.UnsubscribeStrategyById(free, "signal"));
            subscribed.Refresh();
            Until(() => !subscribed.ItemModelList.Any(item => item.Id == free));
            // After unsubscribing, subscribe is JSON null.
            Assert.Equal(JTokenType.Null, Reply(StrategyModel.GetStrategyBacktestSummary(free))["subscribe"].Type);
        }
    }
}
