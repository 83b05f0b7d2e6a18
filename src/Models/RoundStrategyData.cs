/*
 * Holds a periodic-rebalance strategy: selection rule groups, a switch rule, a sort rule and a
 * stock count limit, on top of the common StrategyData fields. It converts these to and from JSON
 * and copies them by a JSON round trip.
 */
using Newtonsoft.Json.Linq;
using quant.Utils;
using System.Collections.Generic;

namespace quant.Models
{
	/// <summary>
	/// 定期调仓策略数据
	/// </summary>
	internal class RoundStrategyData : StrategyData
	{
		#region 定期调仓策略自有属性
		public List<List<StrategyIndicatorData>> ChoiceRules;
		public StrategySwitchData SwitchRule;
		public StrategySortData SortRule;
		public int Limit;
		#endregion

		public RoundStrategyData()
		{
			Init();

			ChoiceRules = new List<List<StrategyIndicatorData>>();
			SwitchRule = new StrategySwitchData();
			SortRule = new StrategySortData();
		}

		public RoundStrategyData(JToken jt) : base(jt)
		{
			// Init runs after the base constructor has built PositionRule from JSON, so the type
			// and position rule id are forced to the round values whatever the JSON held. The
			// default Limit of 10 is then replaced by InitWithJSON.
			Init();

			InitWithJSON(jt);
		}

		private void Init()
		{
			StrategyType = TYPE_ROUND;
			PositionRule.RuleId = 3001;
			Limit = 10;
		}

		private void InitWithJSON(JToken jt)
		{
			ChoiceRules = GetIndicatorArraysByJSON(jt["choice"]);
			SwitchRule = new StrategySwitchData(jt["switch"]);
			SortRule = new StrategySortData(jt["sort"]);

			Limit = JSONHelper.GetDataByName<int>(jt, "limit", JTokenType.None);
		}

		public override JToken ToJSON(int type = 0)
		{
			JObject jo = (JObject)base.StrategyToJSON(type);

			jo["choice"] = GetJSONByIndicatorArrays(ChoiceRules);
			jo["switch"] = SwitchRule.ToJSON();
			jo["sort"] = SortRule.ToJSON();

			jo["limit"] = Limit;

			return jo;
		}

		public override object Clone()
		{
			// The copy is made by serializing and parsing back, so every nested rule object is
			// new. Fields that StrategyToJSON does not write, such as IsPublished and SubCount,
			// come back at their defaults.
			return new RoundStrategyData(ToJSON());
		}
	}
}
