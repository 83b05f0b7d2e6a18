/*
 * Holds a signal strategy: buy, sell and stop-loss rule groups, a sort rule and a limit, on top of
 * the common fields. It loads from JSON, saves to JSON and copies itself through a JSON round
 * trip.
 */
using Newtonsoft.Json.Linq;
using quant.Utils;
using System.Collections.Generic;

namespace quant.Models
{
	/// <summary>
	/// 信号策略数据
	/// </summary>
	internal class SignalStrategyData : StrategyData
	{
		#region 信号策略自有属性
		public List<List<StrategyIndicatorData>> BuyRules;
		public List<List<StrategyIndicatorData>> SellRules;
		public List<List<StrategyIndicatorData>> StoplossRules;
		public StrategySortData SortRule;
		public int Limit;
		#endregion
		
		public SignalStrategyData()
		{
			Init();

			BuyRules = new List<List<StrategyIndicatorData>>();
			SellRules = new List<List<StrategyIndicatorData>>();
			StoplossRules = new List<List<StrategyIndicatorData>>();
			SortRule = new StrategySortData();
		}

		public SignalStrategyData(JToken jt) : base(jt)
		{
			// Init must follow the base constructor, which creates PositionRule. It overrides the
			// JSON's strategy type and position rule id with the signal values, 2002 here rather
			// than the 3001 that the round and small-cap types use.
			Init();

			InitWithJSON(jt);
		}
		
		private void Init()
		{
			StrategyType = TYPE_SIGNAL;
			PositionRule.RuleId = 2002;
			Limit = 5;
		}

		private void InitWithJSON(JToken jt)
		{

			// A missing or null key gives an empty group list instead of null.
			BuyRules = GetIndicatorArraysByJSON(jt["buy"]);
			SellRules = GetIndicatorArraysByJSON(jt["sell"]);
			StoplossRules = GetIndicatorArraysByJSON(jt["stoploss"]);

			SortRule = new StrategySortData(jt["sort"]);

			Limit = JSONHelper.GetDataByName<int>(jt, "limit", JTokenType.None);
		}

		public override JToken ToJSON(int type = 0)
		{
			JObject jo = (JObject)base.StrategyToJSON(type);

			// Each rule list is written as an array of arrays. For example, two buy groups holding
			// one and two indicators write "buy" as [[i1],[i2,i3]].
			jo["buy"] = GetJSONByIndicatorArrays(BuyRules);
			jo["sell"] = GetJSONByIndicatorArrays(SellRules);
			jo["stoploss"] = GetJSONByIndicatorArrays(StoplossRules);

			jo["sort"] = SortRule.ToJSON();

			jo["limit"] = Limit;

			return jo;
		}

		public override object Clone()
		{
			// Like the other strategy types, the copy passes through ToJSON, so IsPublished and
			// SubCount are reset in the clone.
			return new SignalStrategyData(ToJSON());
		}
	}
}
