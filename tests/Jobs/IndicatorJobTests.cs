/*
 * End-to-end tests of the indicator workflow: each test signs a user in, then drives
 * IndicatorModel calls and indicator view models. Callback-style model methods are turned into
 * return values through Reply, which hands them its ok and fail continuations. Refusal yields the
 * failure message instead. Lists that load asynchronously are awaited with Until. The private
 * helpers build a savable formula indicator and save, publish or list it, so a test can start from
 * a published or marketed indicator, often one made under another signed-in user.
 */
using System.Collections.Generic;
using System.Linq;
using quant.Models;
using quant.ViewModels.Indicator;
using Xunit;
using static quant.Tests.Jobs.Job;

namespace quant.Tests.Jobs
{
    [Collection("User")]
    public class IndicatorJobTests
    {
        /// <summary>A formula indicator as the editor makes it, valid to save.</summary>
        private static IndicatorData Formula(string name, string functionName)
        {
            // Formula "C>O" is a fixed, non-empty formula and Pattern repeats the name, which
            // makes the indicator savable. A caller that needs another formula overwrites it, as
            // the trigger-point test does.
            return new IndicatorData(IndicatorData.TYPE_TECH_INDEX) { Name = name, Pattern = name, FunctionName = functionName, Formula = "C>O" };
        }

        private static int Save(IndicatorData indicator)
        {
            // The id the server assigns reaches the ok continuation and is returned.
            return Reply<int>((ok, fail) => IndicatorModel.SaveIndicator(indicator, ok, fail));
        }

        /// <summary>Publishes with the parameters of the saved list's "发布指标" (saving first when it has no id).</summary>
        private static void Publish(IndicatorData indicator)
        {
            // Publish sends the type through GetTypeName, while List sends GetTypeSymbolName, each
            // as its own dialog does.
            var ipps = new IndicatorPublishParams { Name = indicator.Name, Description = indicator.Descriptoin, QCoin = indicator.QCoin, TestCases = indicator.TestCases, Type = IndicatorData.GetTypeName(indicator.Type) };
            // The success callback takes no value, so it is wrapped to report true. Callers then
            // read indicator.IndicatorID, so the publish must set it on the object passed in when
            // it saves first.
            Reply<bool>((ok, fail) => IndicatorModel.PublishIndicator(indicator, ipps, () => ok(true), fail));
        }

        /// <summary>Puts it on the market at that price, with the parameters of the publish dialog.</summary>
        private static void List(IndicatorData indicator, int qcoin)
        {
            // qcoin replaces the indicator's own QCoin as the market price; 0 makes it free to
            // buy, which the purchase test relies on.
            var ipps = new IndicatorPublishParams { Name = indicator.Name, Description = indicator.Descriptoin, QCoin = qcoin, TestCases = indicator.TestCases, Type = IndicatorData.GetTypeSymbolName(indicator.Type) };
            // SubmitToStore takes the id, so the indicator must already be published, and so have
            // an id, before it is listed.
            Reply<bool>((ok, fail) => IndicatorModel.SubmitToStore(indicator.IndicatorID, ipps, () => ok(true), fail));
        }

        /// <summary>
        /// The strategy editor opening again until its list of bought indicators meets the condition: it
        /// marks the lists to be refreshed, and TaskRestraint answers from the last request for 5 s.
        /// </summary>
        private static void UntilEditorLists(System.Func<List<IndicatorFunction>, bool> condition)
        {
            Until(() =>
            {
                // Marking again on each attempt makes the next read fetch anew instead of
                // returning the lists already held.
                IndicatorLib.MarkIndicatorsToBeRefreshed();
                // Because of the 5 s restraint, a change may only show after several attempts, so
                // each attempt pauses briefly before reading.
                System.Threading.Thread.Sleep(200);
                // Only the first group's functions are checked against the condition.
                return condition(Reply(IndicatorLib.GetUserIndicatorGroups())[0].childFunctions);
            });
        }

        [Fact]
        public void ASavedIndicatorIsListedOpenedSavedAsAndDeleted()
        {
            SignIn();
            var indicator = new IndicatorData(IndicatorData.TYPE_TECH_INDEX);
            Assert.Equal("指标公式名字不能为空", indicator.InvalidMessage);   // the editor's save shows it and sends nothing
            indicator.Name = "放量上涨";
            indicator.Pattern = "放量上涨";
            indicator.FunctionName = "FLSZ";
            indicator.Formula = "V>REF(V,1) AND C>O";
            // The numeric id is kept as a string because list items and the by-id lookups compare
            // string ids.
            string id = Save(indicator).ToString();

            var tab = new IndicatorMySavedViewModel(new IndicatorMainViewModel());
            IndicatorSavedItemListViewModel list = tab.SavedListViewModel;
            // The saved list loads asynchronously, so the test waits for the new item before
            // reading it.
            Until(() => list.ItemModelList.Any(item => item.Id == id));
            // The item's Time starts with the current year followed by 年, so an indicator saved
            // now begins with this year.
            Assert.StartsWith(System.DateTime.Now.Year + "年", list.ItemModelList.Single(item => item.Id == id).Time);
            // Selecting the row makes the tab's detail view model load that indicator;
            // IsSuccessful turns true once it has.
            list.SelectedIndex = list.ItemModelList.FindIndex(item => item.Id == id);
            Until(() => tab.SavedDetailViewModel.IsSuccessful);
            Assert.Equal("放量上涨", tab.SavedDetailViewModel.Indicator.Name);
            IndicatorData rule = Reply<IndicatorData>((ok, fail) => IndicatorModel.GetSavedIndicatorById(id, ok, fail));
            Assert.Equal(indicator.Formula, rule.Formula);

            // Save-as, as the editor does it: no id, the name of the dialog.
            rule.IndicatorID = 0;
            rule.Name = "放量上涨副本";
            // With IndicatorID 0 the save creates a new record, so copy is a new id and the
            // original stays until it is removed below.
            string copy = Save(rule).ToString();
            // RemoveIndicatorById takes the numeric id, hence the parse back from the string.
            Reply<bool>((ok, fail) => IndicatorModel.RemoveIndicatorById(int.Parse(id), () => ok(true), fail));
            // Refresh reloads the list, and the wait then holds until the removed id has dropped
            // out.
            list.Refresh();
            Until(() => list.ItemModelList.All(item => item.Id != id));
            Assert.Contains(list.ItemModelList, item => item.Id == copy && item.Name == "放量上涨副本");
        }

        [Fact]
        public void APublishedIndicatorIsInMyPublishedAndModifyReplacesItsFormula()
        {
            SignIn();
            IndicatorData indicator = Formula("突破新高", "TPXG");
            // Publishing an indicator that has no id saves it first, which gives it the
            // IndicatorID read next.
            Publish(indicator);
            string id = indicator.IndicatorID.ToString();
            var published = new IndicatorItemListViewModel("my_published");
            Until(() => published.ItemModelList.Any(item => item.Id == id));
            Assert.Equal(IndicatorState.AUTO_AUDITED, published.ItemModelList.Single(item => item.Id == id).Indicator.State);

            IndicatorData rule = Reply<IndicatorData>((ok, fail) => IndicatorModel.GetSavedIndicatorById(id, ok, fail));
            rule.Formula = "C>REF(HHV(H,20),1)";
            // The update must write through to the saved record, as the re-read by id checks.
            Reply<bool>((ok, fail) => IndicatorModel.UpdatePublishedIndicator(rule, () => ok(true), fail));
            Assert.Equal(rule.Formula, Reply<IndicatorData>((ok, fail) => IndicatorModel.GetSavedIndicatorById(id, ok, fail)).Formula);

            // Signed out, the published and the saved lists are refused and stop loading.
            User.ClearUser();
            // Both lists are built after ClearUser. The wait only needs their loading flags to
            // clear, showing that a refused load does not leave them loading.
            var refused = new IndicatorItemListViewModel("my_published");
            var saved = new IndicatorSavedItemListViewModel();
            Until(() => refused.IsNotLoading && saved.IsNotLoading);
        }

        [Fact]
        public void AListedIndicatorIsBoughtFreeButNotPaidAndCanBeHiddenFromTheStrategyEditor()
        {
            // The seller publishes both indicators under its own name, then lists one free and one
            // at 100 QCoin.
            SignIn("seller", "指标作者");
            IndicatorData free = Formula("金叉", "JC"), paid = Formula("死叉", "SC");
            Publish(free);
            Publish(paid);
            List(free, 0);
            List(paid, 100);

            // SignIn with no arguments switches back to the default user, who buys from the
            // seller.
            SignIn();
            var tab = new IndicatorMarketViewModel(new IndicatorMainViewModel());
            IndicatorItemListViewModel market = tab.MarketListViewModel;
            Until(() => market.ItemModelList.Any(item => item.Id == free.IndicatorID.ToString()));
            // The detail's header buys the indicator of the id that the detail reads.
            market.SelectedIndex = market.ItemModelList.IndexOf(market.ItemModelList.Single(item => item.Id == free.IndicatorID.ToString()));
            Until(() => tab.MarketDetailViewModel.IsSuccessful);
            // The id comes from the loaded detail rather than from free, so the purchase uses what
            // the detail read.
            Reply<bool>((ok, fail) => IndicatorModel.PurchaseIndicatorById(tab.MarketDetailViewModel.Indicator.IndicatorID, "QCOIN", () => ok(true), fail));
            // The paid purchase is refused with the insufficient-balance message, so the free one
            // is the only purchase.
            Assert.Equal("余额不足，未能支付", Refusal<bool>((ok, fail) => IndicatorModel.PurchaseIndicatorById(paid.IndicatorID, "QCOIN", () => ok(true), fail)));

            var purchased = new IndicatorItemListViewModel("my_subscribed");
            Until(() => purchased.ItemModelList.Count > 0);
            // Single asserts that exactly one indicator shows as bought, since the paid purchase
            // failed.
            IndicatorItemViewModel bought = purchased.ItemModelList.Single();
            Assert.Equal(free.IndicatorID.ToString(), bought.Id);
            // The bought indicator must reach the strategy editor's list before hiding it is
            // tested.
            UntilEditorLists(functions => functions.Any(function => function.ID == bought.Id));

            bought.Indicator.Enabled = null;   // unset, as the list reads it: shown
            purchased.ContextItemList[0].Action.Execute(bought);   // 编写策略时隐藏
            // The action's effect arrives asynchronously, so the test waits until Enabled reads
            // false.
            Until(() => bought.Indicator.Enabled == false);
            // Once hidden, the indicator drops from the editor list, which is then empty because
            // it was the only bought one.
            UntilEditorLists(functions => functions.Count == 0);
        }

        [Fact]
        public void AnotherAuthorsFormulaOfAPastedRuleIsLookedUpWhenTheLibraryIsLoaded()
        {
            SignIn("author", "公式作者");
            IndicatorData other = Formula("缩量回调", "SLHT");
            Publish(other);

            SignIn();
            IndicatorLib.MarkIndicatorsToBeRefreshed();   // a new strategy editor, whose rule parts load the library
            // All three groups are loaded in turn before the lookup, so the lookup sees the
            // library as a freshly opened editor would.
            Reply(IndicatorLib.GetSystemStoplossGroups());
            Reply(IndicatorLib.GetSystemIndicatorGroups());
            Reply(IndicatorLib.GetUserIndicatorGroups(true));
            // The other author's indicator is looked up by its id with an empty argument array and
            // must resolve to its name.
            Assert.Equal("缩量回调", Reply(IndicatorLib.GetIndicatorByIdAndArgs(other.IndicatorID.ToString(), new object[0])).Name);
        }

        [Fact]
        public void ARandomTestCaseMayBeAnyStockOfTheListAndAnyYear()
        {
            SignIn();
            // The stock list the random draw picks from is fetched directly, so its length can be
            // compared with the draws.
            StockSummary[] stocks = Reply<StockSummary[]>(StockSummary.GetAvailableStockList);
            Until(() => IndicatorTestCaseViewModel.GetRandomTestCase().Symbol != "SH000001");   // the list has come

            // 400 draws are taken, and every stock and every default year must appear at least
            // once, since the distinct counts must equal the list length and the year count.
            List<IndicatorTestCase> drawn = Enumerable.Range(0, 400).Select(i => IndicatorTestCaseViewModel.GetRandomTestCase()).ToList();
            Assert.Equal(stocks.Length, drawn.Select(testCase => testCase.Symbol).Distinct().Count());
            Assert.Equal(IndicatorTestCase.GetDefaultAvailableIntYears().Count, drawn.Select(testCase => testCase.Year).Distinct().Count());
        }

        [Fact]
        public void TestingAFormulaOnAStockFinishesWithItsTriggerPoints()
        {
            SignIn();
            IndicatorData indicator = Formula("均线金叉", "JXJC");
            // An empty formula is refused with the message asserted, before any test id is issued.
            indicator.Formula = "";
            Assert.Equal("公式不能为空", Refusal<string>((ok, fail) => IndicatorModel.SubmitIndicatorTest(indicator, null, ok, fail)));

            indicator.Formula = "CROSS(MA(C,5),MA(C,20))";
            // A valid formula returns a test id, and its trigger points are then read by that id.
            string test = Reply<string>((ok, fail) => IndicatorModel.SubmitIndicatorTest(indicator, null, ok, fail));
            // For this formula the list of trigger points comes back empty.
            Assert.Empty(Reply<List<string>>((ok, fail) => IndicatorModel.GetTestResultByTestID(test, ok, fail)));
        }
    }
}
