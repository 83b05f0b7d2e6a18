// The stand-in back-end's indicator formulas: saved, published, listed on the market, bought, shown or
// hidden in the strategy editor, tested and deleted. The review of published and listed indicators,
// done by people at the real back-end, is a plain stand-in that accepts them at once. So is the formula
// engine with its market data: a test finishes with no trigger points. The function reference is the
// data file funcs.json.
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Server
{
    public partial class Backend
    {
        /// <summary>
        /// The indicator of that id that the user may see: their own, or (unless own is asked) one that is
        /// listed on the market or that they bought.
        /// </summary>
        private JObject Indicator(Call call, int id, bool own = false)
        {
            if (!indicators.TryGetValue(id, out JObject indicator)
                || ((int)indicator["user_id"] != call.User.Id && (own || ((string)indicator["publish_state"] != "AUDITED" && !call.User.Indicators.ContainsKey(id)))))
                throw new Refusal("指标不存在");
            return indicator;
        }

        private JObject Indicator(Call call, bool own = false)
        {
            return Indicator(call, int.Parse(call["indicator_id"]), own);
        }

        /// <summary>An indicator as the lists show it, with the user's purchase (purchased, buy_time, enabled).</summary>
        private JObject IndicatorItem(JObject indicator, Call call)
        {
            Account owner = users[(int)indicator["user_id"]];
            bool bought = call.User.Indicators.TryGetValue((int)indicator["_id"], out JObject purchase);
            var item = new JObject { ["nickname"] = owner.Name, ["headimgurl"] = owner.Picture, ["quant_mode"] = Mode(owner), ["purchased"] = bought };
            Copy(indicator, item, "_id", "name", "user_id", "major_ver", "minor_ver", "state", "publish_state", "qcoin", "points", "sub_count");
            if (bought)
                item.Merge(purchase);
            return item;
        }

        /// <summary>An indicator as a function of the strategy editor.</summary>
        private static JObject Function(JObject indicator)
        {
            var function = new JObject();
            Copy(indicator, function, "_id", "name", "description", "function_name", "pattern", "params");
            return function;
        }

        /// <summary>Saves a new indicator, or again the user's own saved one whose _id it carries.</summary>
        private object SaveIndicator(Call call)
        {
            JObject indicator = call.Body;
            JObject old = indicator["_id"] == null ? null : Indicator(call, (int)indicator["_id"], true);
            if (old != null && Is(old, "published"))
                throw new Refusal("已发布的指标不能再保存");
            int id = old == null ? NextId() : (int)old["_id"];
            indicator["_id"] = id;
            indicator["user_id"] = call.User.Id;
            indicator["published"] = false;
            indicator["major_ver"] = 1;
            indicator["minor_ver"] = 0;
            indicator["sub_count"] = 0;
            indicator["created_at"] = old?["created_at"] ?? Now();
            indicator["updated_at"] = Now();
            indicators[id] = indicator;
            return new JObject { ["_id"] = id };
        }

        private object RemoveIndicator(Call call)
        {
            indicators.Remove((int)Indicator(call, true)["_id"]);
            return new JObject();
        }

        /// <summary>An indicator in full; its formula only to its owner and buyers, its id to its owner and, when it is on the market, to anyone.</summary>
        private object IndicatorInfo(Call call)
        {
            JObject indicator = Indicator(call);
            var info = (JObject)indicator.DeepClone();
            info.Merge(IndicatorItem(indicator, call));
            bool own = (int)indicator["user_id"] == call.User.Id;
            if (own || (string)indicator["publish_state"] == "AUDITED")
                info["id"] = indicator["_id"];
            if (!own && !Is(info, "purchased"))
                info.Remove("formula");
            return info;
        }

        private object IndicatorRule(Call call)
        {
            var rule = (JObject)IndicatorInfo(call);
            if (rule["formula"] == null)
                throw new Refusal("购买后才能查看指标规则");
            return rule;
        }

        // Review stand-in: a published indicator is accepted (AUTO_AUDITED) at once.
        private object PublishIndicator(Call call)
        {
            JObject indicator = Indicator(call, true);
            Copy(call.Body, indicator, "access", "name", "description", "type", "major_ver", "minor_ver", "qcoin", "points", "test_cases");
            indicator["published"] = true;
            indicator["state"] = "AUTO_AUDITED";
            indicator["published_time"] = Now();
            return new JObject();
        }

        // Review stand-in: an indicator put on the market is accepted (AUDITED) at once.
        private object ListIndicator(Call call)
        {
            JObject indicator = Indicator(call, true);
            if ((string)indicator["state"] != "AUTO_AUDITED")
                throw new Refusal("指标发布通过审核后才能上架");
            Copy(call.Body, indicator, "access", "name", "description", "type", "major_ver", "minor_ver", "qcoin", "points", "test_cases");
            indicator["publish_state"] = "AUDITED";
            indicator["listed_at"] = Now();
            return new JObject();
        }

        // Modify: the published indicator takes what was sent (formula, params, …); the review stand-in accepts it at once.
        private object UpdateIndicator(Call call)
        {
            JObject indicator = Indicator(call, true);
            if (!Is(indicator, "published"))
                throw new Refusal("指标尚未发布");
            call.Body.Remove("_id");
            indicator.Merge(call.Body);
            indicator["state"] = "AUTO_AUDITED";
            indicator["updated_at"] = Now();
            return new JObject();
        }

        /// <summary>The market: listed indicators ordered by "hot" (most bought) or "new" (last listed), paged.</summary>
        private object IndicatorLeaderboard(Call call)
        {
            var listed = indicators.Values.Where(i => (string)i["publish_state"] == "AUDITED").OrderByDescending(i => (string)i["listed_at"]);
            return Page((call["orderby"] == "hot" ? listed.OrderByDescending(i => (int)i["sub_count"]) : listed).Select(i => IndicatorItem(i, call)), call);
        }

        private object PurchaseIndicator(Call call)
        {
            JObject indicator = Indicator(call);
            int id = (int)indicator["_id"];
            if (!call.User.Indicators.ContainsKey(id))
            {
                Pay(call.User, users[(int)indicator["user_id"]], call["currency"], (int)indicator["qcoin"], (int)indicator["points"]);
                call.User.Indicators[id] = new JObject { ["buy_time"] = Now(), ["enabled"] = true };
                indicator["sub_count"] = (int)indicator["sub_count"] + 1;
            }
            return new JObject();
        }

        /// <summary>The user's bought indicators; the themed ones are the platform's own packs, which no request here makes.</summary>
        private object Bought(Call call, bool themed)
        {
            var bought = call.User.Indicators.Keys.Where(indicators.ContainsKey).Select(id => indicators[id]).Where(i => Is(i, "themed") == themed);
            return new JArray(bought.Select(i => IndicatorItem(i, call)));
        }

        /// <summary>Shows (enable) or hides (disable) a bought indicator in the strategy editor.</summary>
        private object Enable(Call call, bool enabled)
        {
            if (!call.User.Indicators.TryGetValue(int.Parse(call["indicator_id"]), out JObject purchase))
                throw new Refusal("未购买该指标");
            purchase["enabled"] = enabled;
            return new JObject();
        }

        private object MyPublishedIndicators(Call call)
        {
            var published = indicators.Values.Where(i => Is(i, "published") && (int)i["user_id"] == call.User.Id).Select(i =>
            {
                var item = new JObject();
                Copy(i, item, "_id", "name", "major_ver", "minor_ver", "state", "publish_state", "qcoin");
                return item;
            });
            return new JObject { ["published"] = new JArray(published) };
        }

        private object MySavedIndicators(Call call)
        {
            var saved = indicators.Values.Where(i => !Is(i, "published") && (int)i["user_id"] == call.User.Id).Select(i => new JObject { ["_id"] = i["_id"], ["name"] = i["name"], ["updated_at"] = i["updated_at"] });
            return new JObject { ["saved"] = new JArray(saved) };
        }

        private object MyEnabledFunctions(Call call)
        {
            var enabled = call.User.Indicators.Where(p => Is(p.Value, "enabled") && indicators.ContainsKey(p.Key)).Select(p => Function(indicators[p.Key]));
            return new JArray(enabled);
        }

        private object MySavedFunctions(Call call)
        {
            return new JArray(indicators.Values.Where(i => !Is(i, "published") && (int)i["user_id"] == call.User.Id).Select(Function));
        }

        // The functions of the ids asked for ("12" or "[12,13]"), as a strategy's rules name them.
        private object Functions(Call call)
        {
            var ids = Regex.Matches(call["indicator_list"], @"\d+").Cast<Match>().Select(m => int.Parse(m.Value));
            return new JArray(ids.Where(indicators.ContainsKey).Select(id => Function(indicators[id])));
        }

        // Formula engine stand-in: a test of the formula (or of a stored indicator the user may see) on the
        // symbol and times asked finishes at once, with no trigger points.
        private object TestIndicator(Call call)
        {
            if (string.IsNullOrEmpty((string)call.Body["indicator"]["formula"]))
                Indicator(call, (int)call.Body["indicator"]["indicator_id"]);
            string id = NextId().ToString();
            tests[id] = new JObject { ["ok"] = true, ["signals"] = new JArray(), ["errors"] = new JArray(), ["symbol"] = call["symbol"], ["start_time"] = call.Body["start_time"], ["end_time"] = call.Body["end_time"] };
            return new JObject { ["test_id"] = id };
        }

        private object TestResult(Call call)
        {
            if (!tests.TryGetValue(call["test_id"], out JObject result))
                throw new Refusal("测试不存在");
            return new JObject { ["result"] = result };
        }
    }
}
