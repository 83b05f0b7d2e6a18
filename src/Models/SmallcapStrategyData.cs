/*
 * Holds a small-cap strategy: selection rule groups, a switch rule and a CapType sent along with
 * the candidates rule, on top of the common fields. It has no sort rule or limit, and its JSON
 * output uses mode 1 for the switch and candidates rules whatever type is passed in.
 */
using Newtonsoft.Json.Linq;
using quant.Utils;
using System.Collections.Generic;

namespace quant.Models
{
	/// <summary>
	/// 小市值策略
	/// </summary>
	internal class SmallcapStrategyData : StrategyData
	{
		#region 小市值策略自有属性
		public List<List<StrategyIndicatorData>> ChoiceRules;
		public StrategySwitchData SwitchRule;
		public string CapType;	// 获取候选池需要的CapType
		#endregion

		/// <summary>
		/// 小市值策略构造函数
		/// </summary>
		public SmallcapStrategyData()
		{
			Init();

			ChoiceRules = new List<List<StrategyIndicatorData>>();
			SwitchRule = new StrategySwitchData();
		}

		/// <summary>
		/// 小市值策略构造函数
		/// </summary>
		/// <param name="jt"></param>
		public SmallcapStrategyData(JToken jt) : base(jt)
		{
			Init();

			InitWithJSON(jt);
		}

		/// <summary>
		/// 初始化策略类型
		/// </summary>
		private void Init()
		{
			// Init runs after the base constructor, so the JSON's strategy type and position rule
			// id are overridden. When loading from JSON, the default CapType of "total" is
			// replaced by the "captype" value.
			StrategyType = TYPE_SMALLCAP;
			PositionRule.RuleId = 3001;
			CapType = "total";
		}

		/// <summary>
		/// 通过JSON初始化策略
		/// </summary>
		/// <param name="jt"></param>
		private void InitWithJSON(JToken jt)
		{
			ChoiceRules = GetIndicatorArraysByJSON(jt["choice"]);
			SwitchRule = new StrategySwitchData(jt["switch"]);

			CapType = JSONHelper.GetDataByName<string>(jt, "captype", JTokenType.None);
		}

		/// <summary>
		/// 转换到对应的JSON对象
		/// </summary>
		/// <returns></returns>
		public override JToken ToJSON(int type = 0)
		{
			JObject jo = (JObject)base.StrategyToJSON(type);

			jo["choice"] = GetJSONByIndicatorArrays(ChoiceRules);
			// Mode 1 is passed here regardless of the type argument.
			jo["switch"] = SwitchRule.ToJSON(1);

			// 根据设置获取候选池
			jo["candidates"] = CandidatesRule.ToJSON(1);

			jo["captype"] = CapType;

			return jo;
		}

		public override object Clone()
		{
			return new SmallcapStrategyData(ToJSON());
		}
	}
}
