/*
 * Checks that strategies built from saved JSON or from a type name serialize back with the fields
 * the server expects, and that an unknown type throws. The tests share the User collection, and
 * each signs in first because new strategies take the user's id.
 */
using System;
using Newtonsoft.Json.Linq;
using quant.Models;
using Xunit;

namespace quant.Tests.Models
{
    [Collection("User")]
    public class StrategyDataTests
    {
        public StrategyDataTests()
        {
            Jobs.Job.SignIn();
        }

        [Fact]
        public void ASavedSignalStrategyIsSentBackWithItsRulesAndTheCandidateLimitFlags()
        {
            var saved = JObject.Parse(@"{strategy_id: 's1', name: 'N', description: 'D', strategy_type: 'signal', user_id: 9,
                candidates: {board: ['SH'], st: ['NORMAL'], afteripo: {period: 'month', n: 3}},
                position: {ruleid: 2002, args: [5]},
                buy: [[{ruleid: 101, args: [5, 0.5, 'up']}], [{ruleid: 102, args: []}]], sell: [],
                stoploss: [[{ruleid: 201, args: [null]}]], sort: {pe: 0}, limit: 8}");

            JToken sent = StrategyData.CreateStrategyByJSON(saved).ToJSON();

            // The expected payload is the saved JSON plus the defaults the model adds: the
            // limited, invisible, qcoin and points fields and four limit-handling flags inside
            // candidates.
            var expected = (JObject)saved.DeepClone();
            expected.Merge(JObject.Parse(@"{limited: false, invisible: false, qcoin: 0, points: 0, candidates: {
                ignoredownlimit: false, ignoreuplimit: true, holduplimit: false, holddownlimit: true}}"));
            Assert.True(JToken.DeepEquals(expected, sent), sent.ToString());
        }

        [Fact]
        public void ANewRoundStrategyBelongsToTheUserAndHasTheDefaultRules()
        {
            // SignIn returns the user whose id the new strategy must carry in user_id.
            int userId = Jobs.Job.SignIn().UserId;
            JToken sent = StrategyData.CreateStrategyByType("Round").ToJSON();

            // Compared as text: the unnamed strategy sends "name": null and "description": null.
            var expected = JObject.Parse(@"{candidates: {board: ['SH', 'SZ', 'CYB', 'ZXB'], st: ['NORMAL', 'ST', '*ST'],
                    ignoredownlimit: false, ignoreuplimit: true, holduplimit: false, holddownlimit: true},
                position: {ruleid: 3001, args: [1]}, name: null, description: null, strategy_type: 'round', user_id: " + userId + @",
                limited: false, invisible: false, qcoin: 0, points: 0,
                choice: [], switch: {tradeday: 0, n: 1, period: 'week'}, sort: {outstanding_cap: 1}, limit: 10}");
            // Comparing the text also checks the order in which keys are written, which DeepEquals
            // ignores.
            Assert.Equal(expected.ToString(), sent.ToString());
        }

        [Fact]
        public void AnUnknownStrategyTypeIsRejected()
        {
            // Assert.Throws passes only when the thrown exception is exactly the base Exception
            // type, not a subclass of it.
            var error = Assert.Throws<Exception>(() => StrategyData.CreateStrategyByType("python"));
            Assert.Equal("strategy type python is not defined!", error.Message);
        }
    }
}
