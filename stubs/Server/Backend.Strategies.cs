// The stand-in back-end's strategies: saved, back-tested, published (as a copy that the market lists),
// subscribed and deleted. The back-test engine and its market data are a plain stand-in: a back-test
// finishes when its state is asked, with empty lists and zero figures, and its charts are blank images.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Server
{
    public partial class Backend
    {
        private const int SubscriptionDays = 30;
        // The stand-in engine's figures of every strategy.
        private static readonly JObject Figures = JObject.Parse(@"{returns: 0, price_change: 0, annual_return: 0, price_change_annual: 0,
            returns_annual: 0, returns_1y: 0, price_change_1y: 0, returns_90d: 0, price_change_90d: 0, returns_30d: 0,
            price_change_30d: 0, max_drawdown: 0, win_rate: 0, orders_per_week: 0, position: 0, overfit_risk: 0, fee: 0}");

        /// <summary>The strategy of that id that the user may see: their own, or (unless own is asked) a published one.</summary>
        private JObject Strategy(Call call, string id, bool own = false)
        {
            if (id == null || !strategies.TryGetValue(id, out JObject strategy) || ((int)strategy["user_id"] != call.User.Id && (own || !Is(strategy, "published"))))
                throw new Refusal("策略不存在");
            return strategy;
        }

        /// <summary>Whether the user owns the strategy or has a running subscription to it: its rule and stocks show to them.</summary>
        private bool Insider(Call call, JObject strategy)
        {
            return (int)strategy["user_id"] == call.User.Id
                || (call.User.Subscriptions.TryGetValue((string)strategy["strategy_id"], out DateTime end) && end > DateTime.UtcNow);
        }

        /// <summary>A strategy as the lists show it, with the stand-in's figures and the user's subscription end.</summary>
        private JObject Listing(JObject strategy, Call call)
        {
            Account owner = users[(int)strategy["user_id"]];
            string id = (string)strategy["strategy_id"];
            var listing = (JObject)Figures.DeepClone();
            Copy(strategy, listing, "strategy_id", "name", "description", "strategy_type", "user_id", "qcoin", "points", "sub_count", "invisible", "published", "published_time");
            listing["nickname"] = owner.Name;
            listing["headimgurl"] = owner.Picture;
            listing["quant_mode"] = Mode(owner);
            listing["market_small_curve_url"] = call.Root + "/v1/images/" + id + "_curve.png";
            if (call.User.Subscriptions.ContainsKey(id))
                listing["expired_at"] = Iso(call.User.Subscriptions[id]);
            return listing;
        }

        private JObject Charts(Call call, params string[] names)
        {
            var charts = new JObject();
            foreach (string name in names)
                charts[name] = call.Root + "/v1/images/" + call["strategy_id"] + "_" + name.Replace("_url", ".png");
            return charts;
        }

        /// <summary>A back-test time as the program sends it (unix seconds) as an ISO string.</summary>
        private static JToken Time(JToken time, JToken otherwise)
        {
            return time?.Type == JTokenType.Integer ? Iso(Epoch.AddSeconds((long)time)) : time ?? otherwise;
        }

        /// <summary>
        /// Saves a new strategy, or again the user's own one whose id it carries; a back-test (temp) is a new
        /// one that the saved list leaves out. With exec the stand-in engine takes it (state PENDING).
        /// </summary>
        private object SaveStrategy(Call call)
        {
            var strategy = (JObject)call.Body["strategy"];
            string id = (string)(strategy["id"] ?? strategy["strategy_id"]);
            JObject old = Is(strategy, "temp") || id == null ? null : Strategy(call, id, true);
            strategy.Remove("id");
            strategy["strategy_id"] = old?["strategy_id"] ?? NextId().ToString();
            strategy["user_id"] = call.User.Id;
            strategy["published"] = false;
            strategy["created_at"] = old?["created_at"] ?? Now();
            strategy["updated_at"] = Now();
            if (Is(call.Body, "exec"))
            {
                strategy["state"] = "PENDING";
                strategy["backtesting_key"] = "backtest" + NextId();
            }
            strategies[(string)strategy["strategy_id"]] = strategy;
            return new JObject { ["strategy"] = new JObject { ["id"] = strategy["strategy_id"], ["strategy_id"] = strategy["strategy_id"], ["name"] = strategy["name"], ["description"] = strategy["description"] } };
        }

        private object MyStrategies(Call call)
        {
            var saved = strategies.Values
                .Where(s => (int)s["user_id"] == call.User.Id && !Is(s, "published") && !Is(s, "temp") && (string)s["strategy_type"] == call["strategy_type"])
                .Select(s => new JObject { ["strategy_id"] = s["strategy_id"], ["name"] = s["name"], ["limited"] = Is(s, "limited"), ["updated_at"] = s["updated_at"], ["created_at"] = s["created_at"] })
                .ToList();
            return new JObject { ["saved"] = new JArray(saved.Where(s => !Is(s, "limited"))), ["limited"] = new JArray(saved.Where(s => Is(s, "limited"))) };
        }

        private object GetStrategy(Call call)
        {
            JObject strategy = Strategy(call, call["strategy_id"]);
            if (!Insider(call, strategy))
                throw new Refusal("订阅后才能查看策略规则");
            return strategy;
        }

        private object DeleteStrategy(Call call)
        {
            strategies.Remove((string)Strategy(call, call["strategy_id"], true)["strategy_id"]);
            return new JObject();
        }

        private object Summary(Call call)
        {
            JObject strategy = Strategy(call, call["strategy_id"]);
            JObject summary = Listing(strategy, call);
            Copy(strategy, summary, "state", "backtesting_key");
            summary["start_time"] = Time(strategy["start_time"], strategy["created_at"]);
            summary["end_time"] = Time(strategy["end_time"], strategy["updated_at"]);
            summary["subscribe"] = summary["expired_at"] == null ? null : new JObject { ["expired_at"] = summary["expired_at"] };
            return summary;
        }

        // The stand-in engine finishes a back-test when its state is asked.
        private object BacktestState(Call call)
        {
            JObject strategy = strategies.Values.FirstOrDefault(s => (string)s["backtesting_key"] == call["backtesting_key"]);
            Strategy(call, (string)strategy?["strategy_id"])["state"] = "SUCCESS";
            return new JObject { ["state"] = "SUCCESS" };
        }

        private object Returns(Call call)
        {
            JObject strategy = Strategy(call, call["strategy_id"]);
            var report = (JObject)Figures.DeepClone();
            report["description"] = strategy["description"];
            report["charts"] = Charts(call, "assets_curve_url", "returns_bar_url", "loss_bar_url", "gain_bar_url", "quarters_bar_url");
            report["start_time"] = Time(strategy["start_time"], strategy["created_at"]);
            report["end_time"] = Time(strategy["end_time"], strategy["updated_at"]);
            report["updated_at"] = strategy["updated_at"];
            report["max_drawdown_period"] = "";
            return report;
        }

        private object Positions(Call call)
        {
            return new JObject { ["charts"] = Charts(call, "positions_pie_url"), ["stock_visible"] = Insider(call, Strategy(call, call["strategy_id"])), ["positions"] = new JArray() };
        }

        private object Orders(Call call)
        {
            return new JObject { ["stock_visible"] = Insider(call, Strategy(call, call["strategy_id"])), ["orders"] = new JArray() };
        }

        private object GainOrLoss(Call call)
        {
            Strategy(call, call["strategy_id"]);
            return new JArray();
        }

        private object GainAndLoss(Call call)
        {
            return new JObject { ["stock_visible"] = Insider(call, Strategy(call, call["strategy_id"])) };
        }

        /// <summary>
        /// Everyone's market: published strategies (a hidden one only to its owner) of the type asked, in
        /// the ranges asked, ordered by the figure asked ("auto": most subscribed), newest first, paged.
        /// </summary>
        private object Leaderboard(Call call)
        {
            string type = call["strategy_type"], order = call["orderby"] ?? "auto";
            var list = strategies.Values
                .Where(s => Is(s, "published") && (!Is(s, "invisible") || (int)s["user_id"] == call.User.Id))
                .Where(s => string.IsNullOrEmpty(type) || (string)s["strategy_type"] == type)
                .Select(s => Listing(s, call))
                .Where(s => new[] { "max_drawdown", "orders_per_week", "position", "overfit_risk" }.All(range => InRanges(call[range], (double)s[range])))
                .OrderByDescending(s => (string)s["published_time"])
                .OrderBy(s => order == "auto" ? -(int)s["sub_count"] : order == "max_drawdown" ? (double)s[order] : -(double)s[order]);
            return Page(list, call);
        }

        /// <summary>Whether a figure is in one of the ranges asked ("lt30,30to50,gt50"; "25,50,75,100" are upper bounds); none asked takes all.</summary>
        private static bool InRanges(string ranges, double value)
        {
            return string.IsNullOrEmpty(ranges) || ranges.Split(',').Any(range =>
                range.StartsWith("lt") ? value < double.Parse(range.Substring(2)) :
                range.StartsWith("gt") ? value > double.Parse(range.Substring(2)) :
                range.Contains("to") ? value >= double.Parse(range.Remove(range.IndexOf("to"))) && value <= double.Parse(range.Substring(range.IndexOf("to") + 2)) :
                value <= double.Parse(range));
        }

        private object MyPublished(Call call)
        {
            return new JArray(strategies.Values.Where(s => Is(s, "published") && (int)s["user_id"] == call.User.Id).Select(s => Listing(s, call)));
        }

        // Every market subscription goes under "smallcap", the key that the program reads.
        private object MySubscriptions(Call call)
        {
            var subscribed = call.User.Subscriptions.Keys.Where(strategies.ContainsKey).Select(id => Listing(strategies[id], call));
            return new JObject { ["smallcap"] = new JObject { ["strategies"] = new JArray(subscribed) } };
        }

        private object Subscribe(Call call)
        {
            JObject strategy = Strategy(call, call["strategy_id"]);
            if (!Is(strategy, "published") || (string)strategy["strategy_type"] != call["strategy_type"])
                throw new Refusal("策略不存在");
            if (!Insider(call, strategy))
            {
                int qcoin = (int)strategy["qcoin"], points = (int)strategy["points"];
                Pay(call.User, users[(int)strategy["user_id"]], qcoin > 0 ? "QCOIN" : "POINTS", qcoin, points);
                call.User.Subscriptions[call["strategy_id"]] = DateTime.UtcNow.AddDays(SubscriptionDays);
                strategy["sub_count"] = (int)strategy["sub_count"] + 1;
            }
            return new JObject();
        }

        private object Unsubscribe(Call call)
        {
            if (call.User.Subscriptions.Remove(call["strategy_id"]) && strategies.TryGetValue(call["strategy_id"], out JObject strategy))
                strategy["sub_count"] = (int)strategy["sub_count"] - 1;
            return new JObject();
        }

        /// <summary>Publishes a copy of the user's strategy, with the settings sent; the market lists the copy.</summary>
        private object PublishStrategy(Call call)
        {
            var published = (JObject)Strategy(call, call["strategy_id"], true).DeepClone();
            string id = NextId().ToString();
            published["strategy_id"] = id;
            published["published"] = true;
            published["published_time"] = Now();
            published["sub_count"] = 0;
            published["state"] = "SUCCESS";
            published.Remove("backtesting_key");
            published.Remove("temp");
            Settle(call, published);
            strategies[id] = published;
            return new JObject { ["strategy_id"] = id };
        }

        private object StrategySettings(Call call)
        {
            Settle(call, Strategy(call, call["strategy_id"], true));
            return new JObject();
        }

        /// <summary>Puts the publish settings sent on a strategy; hiding it from the market needs the simu VIP mode.</summary>
        private static void Settle(Call call, JObject strategy)
        {
            if (Is(call.Body, "invisible") && (string)Mode(call.User)?["name"] != "quant.simu")
                throw new Refusal("私募VIP才能隐藏策略");
            Copy(call.Body, strategy, "name", "description", "qcoin", "points", "invisible");
        }
    }
}
