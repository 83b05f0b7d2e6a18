/*
 * Defines the fields every strategy shares, reads them from and writes them to JSON, and picks the
 * concrete subclass from the strategy type. Subclass constructors run after these, overwrite
 * StrategyType and the position rule id, and then add their own rule lists through
 * GetIndicatorArraysByJSON and GetJSONByIndicatorArrays. Other helpers reformat rule JSON text,
 * turn rule lists into indicator functions asynchronously, and encrypt code text with
 * ComputerInfo's machine fingerprints.
 */
using Newtonsoft.Json.Linq;
using quant.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace quant.Models
{

	/// <summary>
	/// quant策略参数对象
	/// </summary>
	internal abstract class StrategyData : JSONData, ICloneable
	{
		/// <summary>
		/// DecodeCodeText strips exactly the length of this prefix before decrypting.
		/// </summary>
		private const string ENCODE_PREFIX = "__quant_windows_strategy__://";

		#region 策略类型枚举
		public const string TYPE_SIGNAL = "signal";
		public const string TYPE_ROUND = "round";
		public const string TYPE_SMALLCAP = "smallcap";
		#endregion

		#region 策略公共属性
		public string StrategyId;
		public string StrategyName;
		public string StrategyDescription;
		public string StrategyType;
		public string StartTime;
		public string EndTime;
		public string SeekerId;
		/// <summary>
		/// Set from the current user when the object is created; the JSON constructor keeps this
		/// value unless user_id is an integer.
		/// </summary>
		public int OwnerId = User.GetInstance().UserId;
		public bool IsPublished;
		public bool IsLimited;
		public bool IsInvisible;
		public int SubCount;
		public int Points;
		public int QCoin;
		public StrategyCandidatesData CandidatesRule;
		public StrategyIndicatorData PositionRule;
		#endregion

		/// <summary>
		/// 策略公共构造方法，创建空策略
		/// </summary>
		public StrategyData()
		{
			// 初始化公共属性准备并初始化公共对象
			CandidatesRule = new StrategyCandidatesData();
			// New strategies start with position rule 3001 and the single argument 1, and
			// subclasses may change the rule id afterwards.
			PositionRule = new StrategyIndicatorData(3001, new List<object> {1});
		}

		/// <summary>
		/// jt must not be null. Each field is taken only when its token has the expected JSON type;
		/// otherwise strings stay null, flags false and counts 0, so a sub_count sent as the string
		/// "5" reads as 0.
		/// </summary>
		public StrategyData(JToken jt)
		{
			// 公共对象
			CandidatesRule = new StrategyCandidatesData(jt["candidates"]);
			PositionRule = new StrategyIndicatorData(jt["position"]);

			// 公共属性
			OwnerId = jt["user_id"] != null && jt["user_id"].Type.Equals(JTokenType.Integer) ? (int) jt["user_id"] : OwnerId;
			// strategy_id takes priority over id. When strategy_id exists but is not a string, id
			// is not consulted and StrategyId stays null.
			if (jt["strategy_id"] == null) {
				StrategyId = jt["id"] != null && jt["id"].Type.Equals(JTokenType.String) ? jt["id"].ToString() : null;
			}
			else {
				if (jt["strategy_id"].Type.Equals(JTokenType.String)) {
					StrategyId = jt["strategy_id"].ToString();
				}
			}
			StrategyName = jt["name"] != null && jt["name"].Type.Equals(JTokenType.String) ? jt["name"].ToString() : null;
			StrategyDescription = jt["description"] != null && jt["description"].Type.Equals(JTokenType.String) ? jt["description"].ToString() : null;
			StrategyType = jt["strategy_type"] != null && jt["strategy_type"].Type.Equals(JTokenType.String) ? jt["strategy_type"].ToString() : null;
			SeekerId = jt["seeker_id"] != null && jt["seeker_id"].Type.Equals(JTokenType.String) ? jt["seeker_id"].ToString() : null;
			StartTime = jt["start_time"] != null && jt["start_time"].Type.Equals(JTokenType.String) ? jt["start_time"].ToString() : null;
			EndTime = jt["end_time"] != null && jt["end_time"].Type.Equals(JTokenType.String) ? jt["end_time"].ToString() : null;
			IsPublished = jt["published"] != null && jt["published"].Type.Equals(JTokenType.Boolean) ? (bool) jt["published"] : false;
			IsLimited = jt["limited"] != null && jt["limited"].Type.Equals(JTokenType.Boolean) ? (bool)jt["limited"] : false;
			IsInvisible = jt["invisible"] != null && jt["invisible"].Type.Equals(JTokenType.Boolean) ? (bool)jt["invisible"] : false;
			SubCount = jt["sub_count"] != null && jt["sub_count"].Type.Equals(JTokenType.Integer) ? (int)jt["sub_count"] : 0;
			Points = jt["points"] != null && jt["points"].Type.Equals(JTokenType.Integer) ? (int)jt["points"] : 0;
			QCoin = jt["qcoin"] != null && jt["qcoin"].Type.Equals(JTokenType.Integer) ? (int)jt["qcoin"] : 0;
		}

		public abstract object Clone();

		/// <summary>
		/// 根据策略类型生成策略
		/// </summary>
		/// <param name="type"></param>
		/// <param name="jt"></param>
		/// <returns></returns>
		public static StrategyData CreateStrategyByType(string type, JToken jt = null)
		{
			// The type is lower-cased first, so "Signal" and "SIGNAL" both pick the signal class;
			// any other value throws. With a null jt, the empty constructor gives default rules.
			switch (type.ToLower())
			{
				case TYPE_SIGNAL:
					return jt != null ? new SignalStrategyData(jt) : new SignalStrategyData();
				case TYPE_ROUND:
					return jt != null ? new RoundStrategyData(jt) : new RoundStrategyData();
				case TYPE_SMALLCAP:
					return jt != null ? new SmallcapStrategyData(jt) : new SmallcapStrategyData();
				default:
					throw new Exception($"strategy type {type} is not defined!");
			}
		}

		/// <summary>
		/// 根据JSON对象构造策略
		/// </summary>
		/// <param name="jt"></param>
		/// <returns></returns>
		public static StrategyData CreateStrategyByJSON(JToken jt)
		{
			if (jt == null)
				throw new Exception("JSON Object can not be null!");

			// The JSON must contain strategy_type, and its text decides which subclass parses the
			// rest.
			return CreateStrategyByType(jt["strategy_type"].ToString(), jt);
		}

		/// <summary>
		/// 获取策略类型名称
		/// </summary>
		/// <returns></returns>
		public string StrategyTypeName {
			get
			{
				// This comparison does not lower-case, so only the exact constants get a display
				// name; anything else gives an empty string.
				switch (StrategyType)
				{
					case TYPE_SIGNAL:
						return "信号策略";
					case TYPE_ROUND:
						return "定期调仓策略";
					case TYPE_SMALLCAP:
						return "小市值策略";
					default:
						return "";
				}
			}
		}

		#region JSON工具类方法
		// 根据JArray格式生成指标
		public static List<List<StrategyIndicatorData>> GetIndicatorArraysByJSON(JToken indicatorArraysJSON)
		{
			var indicatorArrays = new List<List<StrategyIndicatorData>>();

			// A missing key or JSON null gives an empty list rather than null. Otherwise every
			// element must be an array, so [[a,b],[c]] becomes two groups holding two indicators
			// and one.
			if (indicatorArraysJSON == null || indicatorArraysJSON.Type.Equals(JTokenType.Null))
			{
				return indicatorArrays;
			}

			foreach (JArray ruleArray in (JArray)indicatorArraysJSON)
			{
				var indicators = new List<StrategyIndicatorData>();
				foreach (JToken indicatorJSON in ruleArray)
				{
					indicators.Add(new StrategyIndicatorData(indicatorJSON));
				}
				indicatorArrays.Add(indicators);
			}
			return indicatorArrays;
		}

		// 从指标JSON得到JSON对象
		public static JToken GetJSONByIndicatorArrays(List<List<StrategyIndicatorData>> indicatorArrays)
		{
			var indicatorArrayJSON = new JArray();

			// 如果没有指标则返回空数组
			if (indicatorArrays == null)
			{
				return indicatorArrayJSON;
			}

			// This mirrors GetIndicatorArraysByJSON: the outer list becomes an array of arrays
			// holding each indicator's default ToJSON output.
			foreach (var indicators in indicatorArrays)
			{
				var indicatorJSON = new JArray();
				foreach (var indicator in indicators)
				{
					indicatorJSON.Add(indicator.ToJSON());
				}
				indicatorArrayJSON.Add(indicatorJSON);
			}
			return indicatorArrayJSON;
		}

		public static string GetFormalizedIndicatorArraysText(string ruleArraysText)
		{
			if (string.IsNullOrEmpty(ruleArraysText))
				return string.Empty;

			try
			{
				// Only a root array is reformatted: each inner array opens on its own line
				// indented four spaces, and each rule sits on its own line indented eight. For
				// example, [[{"a": 1}]] comes out as the lines "[", "    [", "        {"a":1}", "
				// ]" and "]".
				if (JToken.Parse(ruleArraysText) is JArray ruleArray)
				{
					var formalizedTextList = new List<string>{"["};
					foreach (var itemToken in ruleArray)
					{
						if (itemToken is JArray rules)
						{
							formalizedTextList.Add("\n    [");
							foreach (var ruleToken in rules)
							{
								formalizedTextList.Add("\n        ");
								// The regex removes whitespace everywhere in the rule text,
								// including inside string values.
								formalizedTextList.Add(Regex.Replace(ruleToken.ToString(), @"\s+", string.Empty));
								if (ruleToken != rules.Last) {
									formalizedTextList.Add(",");
								}
							}
							formalizedTextList.Add("\n    ]");
							if (itemToken != ruleArray.Last)
							{
								formalizedTextList.Add(",");
							}
						} else {
							formalizedTextList.Add(itemToken.ToString());
						}
					}
					formalizedTextList.Add("\n]");
					return string.Join("", formalizedTextList);
				}

				// Text whose root is not an array, or that fails to parse, is returned unchanged.
				return ruleArraysText;
			} catch {
				return ruleArraysText;
			}
		}
		
		/// <summary>
		/// Keeps the two-level grouping of ruleArrays. Each indicator is looked up in IndicatorLib
		/// by its rule id as text and its arguments, one group's lookups are joined with
		/// Promise.All, and the groups are joined again. The result is then copied into
		/// ObservableCollections.
		/// </summary>
		public static Promise<ObservableCollection<ObservableCollection<IndicatorFunction>>, string> GetIndicatorFunctionArrays(List<List<StrategyIndicatorData>> ruleArrays)
		{
			return new Promise<ObservableCollection<ObservableCollection<IndicatorFunction>>, string>((resolve, reject) =>
			{
				var innerFunctionListPromises = new List<Promise<List<IndicatorFunction>, string>>();
				foreach (var innerIndicators in ruleArrays)
				{
					var getIndicatorPromises = new List<Promise<IndicatorFunction, string>>();

					foreach (var indicator in innerIndicators) {
						getIndicatorPromises.Add(IndicatorLib.GetIndicatorByIdAndArgs(indicator.RuleId.ToString(), indicator.Args));
					}

					innerFunctionListPromises.Add(Promise<IndicatorFunction, string>.All(getIndicatorPromises));
				}
					
				// The error handler forwards the combined promise's error string straight to
				// reject.
				Promise<List<IndicatorFunction>, string>.All(innerFunctionListPromises).Then(innerFuncArrays => {
					// 返回设置条件/排序规则用的指标函数数组，如
					// [ ..., [买入策略3： func1, func2], [买入策略4：func3, func4], [排序策略：func5, func6], ...]
					// 条件设置：买入策略3/4需且仅需要一个入场，所以需要或条件
					// 排序规则：排序策略先以func5排序，然后func6排序，所以需要且条件
					var retFuncArray = new ObservableCollection<ObservableCollection<IndicatorFunction>>(); // 返回的结果数组
					foreach (var ruleArray in innerFuncArrays) // 循环将所有指标生成数组装入返回结果的数组
					{
						var ruleArrayLi = new ObservableCollection<IndicatorFunction>(); // 构建每个子条件指标
						foreach (var func in ruleArray) // 循环将所有指标装入每个条件
						{
							ruleArrayLi.Add(func);
						}
						retFuncArray.Add(ruleArrayLi);
					}
									
					resolve(retFuncArray); // 返回所有指标构建的二维数组
				}, error => reject(error), null);
			});
		}
		#endregion

		#region 用于策略代码加密和解密
		public static bool IsEncodedCode(string code)
		{
			if (string.IsNullOrEmpty(code))
				return false;

			// Only the prefix is checked, not whether the rest can be decrypted.
			return code.StartsWith(ENCODE_PREFIX);
		}
		
		public static string EncodeCodeText(string originalCode)
		{
			if (string.IsNullOrEmpty(originalCode))
				return string.Empty;

			try
			{
				// Both machine fingerprints are passed to encrypt and to decrypt, so the result is
				// tied to values from this machine's CPU and disk lookups. If encryption throws,
				// the plain code comes back without the prefix, and IsEncodedCode reports it as
				// not encoded.
				return ENCODE_PREFIX + QuantAES.EncryptToString(originalCode, ComputerInfo.GetFingerPrint(), ComputerInfo.GetFingerPrint2());
			}
			catch
			{
				return originalCode;
			}
		}

		public static string DecodeCodeText(string encodedCode)
		{
			if (string.IsNullOrEmpty(encodedCode))
				return string.Empty;

			if (encodedCode.StartsWith(ENCODE_PREFIX))
			{
				try
				{
					// On failure the input comes back unchanged, prefix included, so IsEncodedCode
					// on the result still reports true.
					return QuantAES.DecryptFromString(encodedCode.Substring(ENCODE_PREFIX.Length), ComputerInfo.GetFingerPrint(), ComputerInfo.GetFingerPrint2());
				}
				catch {
					return encodedCode;
				}
			} else {
				return encodedCode;
			}
		}
		#endregion

		/// <summary>
		/// 生成策略公共属性的JSON对象
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		protected JToken StrategyToJSON(int type = 0)
		{
			var jo = new JObject();

			// Ids are written only when non-empty, and the time range only when both ends are set,
			// so a strategy with only StartTime writes neither.
			if (!string.IsNullOrEmpty(StrategyId))
			{
				jo["strategy_id"] = StrategyId;
			}
			if (!string.IsNullOrEmpty(SeekerId))
			{
				jo["seeker_id"] = SeekerId;
			}
			if (!string.IsNullOrEmpty(StartTime) && !string.IsNullOrEmpty(EndTime))
			{
				jo["start_time"] = StartTime;
				jo["end_time"] = EndTime;
			}

			// The type argument reaches only the candidates and position rules. published and
			// sub_count are not written, so reading this JSON back leaves IsPublished false and
			// SubCount 0.
			jo["candidates"] = CandidatesRule.ToJSON(type);
			jo["position"] = PositionRule.ToJSON(type);
			jo["name"] = StrategyName;
			jo["description"] = StrategyDescription;
			jo["strategy_type"] = StrategyType;
			jo["user_id"] = OwnerId;
			jo["limited"] = IsLimited;
			jo["invisible"] = IsInvisible;
			jo["qcoin"] = QCoin;
			jo["points"] = Points;

			return jo;
		}

		public override int GetHashCode()
		{
			// Hashes the serialized JSON, so strategies that serialize to the same text share a
			// hash, and changing any serialized field changes it.
			return ToJSON().ToString().GetHashCode();
		}
	}
}
