/*
 * Holds one indicator rule of a strategy as a numeric rule id and a list of mixed-type arguments,
 * read from JSON and written back to JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace quant.Models
{
	class StrategyIndicatorData : JSONData
	{
		public int RuleId;
		public List<Object> Args;

		public StrategyIndicatorData() { }

		public StrategyIndicatorData(JToken jt)
		{
			// Both ruleid and args must exist. JSON integers become int, floats become double and
			// null stays null. Anything else, such as a boolean, is kept as its text, so it
			// serialises back as a string.
			this.RuleId = (int)jt["ruleid"];
			this.Args = new List<Object>();
			foreach (var jtArg in jt["args"])
			{
				if (jtArg == null || jtArg.Type.Equals(JTokenType.Null))
				{
					this.Args.Add(null);
					continue;
				}
				switch (jtArg.Type)
				{
					case JTokenType.Integer:
						this.Args.Add((int)jtArg);
						break;
					case JTokenType.Float:
						this.Args.Add((double)jtArg);
						break;
					case JTokenType.String:
						this.Args.Add(jtArg.ToString());
						break;
					default:
						this.Args.Add(jtArg.ToString());
						break;
				}
			}
		}

		public StrategyIndicatorData(int ruleId, List<Object> args)
		{
			this.RuleId = ruleId;
			// A given list is kept by reference, not copied; null becomes an empty list.
			this.Args = args == null ? new List<Object>() : args;
		}

		public override JToken ToJSON(int type = 0)
		{
			JObject jo = new JObject();
			JArray ja = new JArray();
			jo["ruleid"] = this.RuleId;
			if (this.Args != null && this.Args.Count > 0)
				foreach (var arg in this.Args)
					ja.Add(arg);
			jo["args"] = ja;
			return jo;
		}
	}
}
