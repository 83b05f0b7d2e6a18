/*
 * Wraps backend requests to the backtrack module for market leaderboards, subscriptions, published
 * and saved strategies, and backtest results. The three list getters take callbacks and turn each
 * response item into a PublishedStrategyItem. The other methods build a small JSON parameter
 * object and return the Promise from ResourceManager.PromiseRequest unchanged, so callers read the
 * raw JToken themselves. Wherever a parameter object is built with JObject.Parse, ids and types
 * are placed inside double quotes in that JSON text.
 */
using Newtonsoft.Json.Linq;
using quant.Utils;
using quant.Utils.ResourceManager;
using System;
using System.Collections.Generic;

namespace quant.Models
{
    class StrategyModel
    {
        /// <summary>
        /// paramsData must be a JObject or null because of the cast. The response is enumerated
        /// item by item. An item whose PublishedStrategyItem constructor throws is written to the
        /// console and skipped, so the callback gets only the items that parsed, possibly an empty
        /// list. useCache is passed to Request unchanged.
        /// </summary>
        public static void GetLeaderboardStrategies(JToken paramsData, Action<List<PublishedStrategyItem>> successCallback, Action<string> errorCallback, bool useCache = true)
        {
            ResourceManager.Request("backtrack", "getMarketLeaderboard", (JObject)paramsData, strategyDatas => {
                var result = new List<PublishedStrategyItem>();
                foreach (JToken strategy in strategyDatas)
                {
                    try
                    {
                        result.Add(new PublishedStrategyItem(strategy));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("exception: {0}", e);
                    }
                }

                successCallback?.Invoke(result);
            }, errorCallback, useCache);
        }

        /// <summary>
        /// Reads the strategies under smallcap.strategies in the response, not at its root, and
        /// skips items that fail to parse in the same way. The request always sends strategy_type
        /// MARKET.
        /// </summary>
        public static void GetMySubscribedStrategies(Action<List<PublishedStrategyItem>> successCallback, Action<string> errorCallback)
        {
            ResourceManager.RequestWithCache("backtrack", "getSubscription", JObject.Parse("{strategy_type:'MARKET'}"), strategyDatas => {
                var result = new List<PublishedStrategyItem>();
                foreach (JToken strategy in strategyDatas["smallcap"]["strategies"])
                {
                    try
                    {
                        result.Add(new PublishedStrategyItem(strategy));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("exception: {0}", e);
                    }
                }

                successCallback?.Invoke(result);
            }, errorCallback);
        }

        /// <summary>
        /// Sorts newest first by subtracting a's PublishedTime from b's. For example, items with
        /// times 100 and 200 come out as 200, then 100. Sorting happens only when a callback is
        /// given, since otherwise the result is dropped.
        /// </summary>
        public static void GetMyPublishedStrategies(Action<List<PublishedStrategyItem>> successCallback, Action<string> errorCallback)
        {
            ResourceManager.RequestWithCache("backtrack", "getPublishedMarketStrategies", null, strategyDatas => {
                var result = new List<PublishedStrategyItem>();
                foreach (JToken strategy in strategyDatas)
                {
                    try
                    {
                        result.Add(new PublishedStrategyItem(strategy));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("exception: {0}", e);
                    }
                }
                if (successCallback != null)
                {
                    result.Sort((PublishedStrategyItem a, PublishedStrategyItem b) => b.PublishedTime - a.PublishedTime);
                    successCallback(result);
                }
            }, errorCallback);
        }

        /// <summary>
        /// The response is turned into a StrategyData by StrategyData.CreateStrategyByJSON before
        /// the callback runs.
        /// </summary>
        public static void GetRuleById(string id, Action<StrategyData> successCallback, Action<string> errorCallback)
        {
            ResourceManager.Request("backtrack", "getSmallfirmStrategyRuleById", JObject.Parse("{strategy_id: \"" + id + "\"}"), data => {
                successCallback?.Invoke(StrategyData.CreateStrategyByJSON(data));
            }, errorCallback, false, false);
        }
        /// <summary>
        /// This and the next three backtest getters send only strategy_id and differ only in the
        /// backtrack action they call.
        /// </summary>
        public static Promise<JToken, string> GetStrategyBacktestSummary(string id)
        {
            return ResourceManager.PromiseRequest("backtrack", "getBacktrackSummary", JObject.Parse("{strategy_id: \"" + id + "\"}"), false, false);
        }

        public static Promise<JToken, string> GetStrategyBacktestReport(string id)
        {
            return ResourceManager.PromiseRequest("backtrack", "getBacktrackReturns", JObject.Parse("{strategy_id: \"" + id + "\"}"), false, false);
        }

        public static Promise<JToken, string> GetStrategyBacktestPositions(string id)
        {
            return ResourceManager.PromiseRequest("backtrack", "getBacktrackPositions", JObject.Parse("{strategy_id: \"" + id + "\"}"), false, false);
        }

        public static Promise<JToken, string> GetStrategyBacktestTransctions(string id)
        {
            return ResourceManager.PromiseRequest("backtrack", "getBacktrackOrders", JObject.Parse("{strategy_id: \"" + id + "\"}"), false, false);
        }

        /// <summary>
        /// A limit of 0 leaves the limit field out of the request; any other value, including a
        /// negative one, is sent as given.
        /// </summary>
        public static Promise<JToken, string> GetStrategyBacktestProfitableStocks(string id, int limit = 0)
        {
            var json = new JObject
            {
                { "strategy_id", id }
            };
            if (limit != 0)
            {
                json["limit"] = limit;
            }
            return ResourceManager.PromiseRequest("backtrack", "getBacktrackProfitableStocks", json, false, false);
        }

        /// <summary>
        /// Same limit rule as GetStrategyBacktestProfitableStocks.
        /// </summary>
        public static Promise<JToken, string> GetStrategyBacktestLossStocks(string id, int limit = 0)
        {
            var json = new JObject
            {
                { "strategy_id", id }
            };
            if (limit != 0)
            {
                json["limit"] = limit;
            }

            return ResourceManager.PromiseRequest("backtrack", "getBacktrackLossStocks", json, false, false);
        }

        public static Promise<JToken, string> GetStrategyBacktestProfitAndLossStocks(string id)
        {
            return ResourceManager.PromiseRequest("backtrack", "getBacktrackProfitableAndLossStocks", JObject.Parse("{strategy_id: \"" + id + "\"}"), false, false);
        }

        /// <summary>
        /// Subscribe and unsubscribe send the same two fields and differ only in the action name.
        /// </summary>
        public static Promise<JToken, string> SubscribeStrategyById(string id, string type)
        {
            return ResourceManager.PromiseRequest("backtrack", "subscribeMarketStrategy", JObject.Parse("{strategy_type: \"" + type + "\", strategy_id: \"" + id + "\"}"), false, false);
        }

        public static Promise<JToken, string> UnsubscribeStrategyById(string id, string type)
        {
            return ResourceManager.PromiseRequest("backtrack", "removeMarketSubscription", JObject.Parse("{strategy_type: \"" + type + "\", strategy_id: \"" + id + "\"}"), false, false);
        }

        public static Promise<JToken, string> RemoveStrategyById(string id)
        {
            return ResourceManager.PromiseRequest("backtrack", "removeSmallfirmStrategyById", JObject.Parse("{strategy_id: \"" + id + "\"}"), false, false);
        }

        /// <summary>
        /// Writes strategy_id into the caller's paramsJSON, replacing any value already there, and
        /// sends that same object, so the caller sees the change.
        /// </summary>
        public static Promise<JToken, string> UpdatePublishedStrategyById(string id, JObject paramsJSON)
        {
            paramsJSON["strategy_id"] = id;
            return ResourceManager.PromiseRequest("backtrack", "setMarketStrategy", paramsJSON, false, false);
        }
        public static Promise<JToken, string > GetMySavedStrategiesByType(string type)
        {
            return ResourceManager.PromiseRequest("backtrack", "getMySmallfirmStrategies", JObject.Parse("{strategy_type: \"" + type + "\"}"), false, false);
        }

        /// <summary>
        /// The strategy token goes under strategy and IsExec under exec.
        /// </summary>
        public static Promise<JToken, string> SaveStrategy(JToken strategy, bool IsExec = false)
        {
            var params2 = new JObject
            {
                {"strategy", strategy },
                {"exec", IsExec }
            };
            return ResourceManager.PromiseRequest("backtrack", "saveSmallfirmStrategy", params2, false, false);
        }

        /// <summary>
        /// Like UpdatePublishedStrategyById, this changes the caller's paramsJSON in place before
        /// sending it.
        /// </summary>
        public static Promise<JToken, string> PublishStrategy(string strategyId, JObject paramsJSON)
        {
            paramsJSON["strategy_id"] = strategyId;
            return ResourceManager.PromiseRequest("backtrack", "publishMarketStrategy", paramsJSON, false, false);
        }

        /// <summary>
        /// category is sent as publish when isPublished is true, and as history otherwise.
        /// </summary>
        public static Promise<JToken, string> GetBacktestProgress(string backtestingKey, bool isPublished)
        {
            return ResourceManager.PromiseRequest("backtrack", "getSmallfirmProgressByKey", new JObject
                {
                    { "backtesting_key", backtestingKey },
                    { "category", isPublished ? "publish" : "history" }
                }, false, false);
        }
    }
}
