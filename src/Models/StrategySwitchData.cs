/*
 * Describes a rebalancing schedule: every N units of Peroid, on the first trading day when
 * Tradeday is 0 or the last otherwise, plus two limit flags. It converts to and from JSON and
 * renders a Chinese rule sentence.
 */
using Newtonsoft.Json.Linq;

namespace quant.Models
{
	class StrategySwitchData : JSONData
	{
		public int Tradeday;
		public int N = 1;
		public string Peroid = "week";
		public bool HoldUpLimit;
		public bool IgnoreDownLimit;

		public StrategySwitchData() { }

		public StrategySwitchData(JToken jt)
		{
			JToken jtoken;
		
			jtoken = jt["tradeday"];
			// Absent or null keys keep the field initialisers, so an empty object yields N 1,
			// period week, the first trading day and both flags false.
			this.Tradeday = ( jtoken == null || jtoken.Type.Equals(JTokenType.Null)) ? this.Tradeday : (int) jtoken;

			jtoken = jt["n"];
			this.N = (jtoken == null || jtoken.Type.Equals(JTokenType.Null)) ? this.N : (int)jtoken;

			jtoken = jt["period"];
			this.Peroid = (jtoken == null || jtoken.Type.Equals(JTokenType.Null)) ? this.Peroid : jtoken.ToString();

			jtoken = jt["holduplimit"];
			this.HoldUpLimit = (jtoken == null || jtoken.Type.Equals(JTokenType.Null)) ? this.HoldUpLimit : (bool) jtoken;

			jtoken = jt["ignoredownlimit"];
			this.IgnoreDownLimit = (jtoken == null || jtoken.Type.Equals(JTokenType.Null)) ? this.IgnoreDownLimit : (bool)jtoken;
		}

		public StrategySwitchData
		(
			int tradeday,
			int n,
			string peroid,
			bool holduplimit = false,
			bool ignoredownlimit=false
		)
		{
			Tradeday = tradeday;
			N = n;
			Peroid = peroid;
			HoldUpLimit = holduplimit;
			IgnoreDownLimit = ignoredownlimit;
		}

        public override JToken ToJSON(int type = 0)
        {
            JToken jo =  new JObject
                        {
                        { "tradeday", this.Tradeday == 0 ? 0 : 1 },
                        { "n", this.N },
                        { "period", this.Peroid },
						};
			// Unlike StrategyCandidatesData, the limit flags are written only when type is not 0.
			if (type != 0)
			{
				jo["holduplimit"] = this.HoldUpLimit;
				jo["ignoredownlimit"] = this.IgnoreDownLimit;
			}
			return jo;
        }

		public string GetRuleString()
		{
			// A daily period uses the T + N form; other periods become a unit label. For example,
			// month with N 6 and Tradeday 1 gives a half-year schedule on the last trading day,
			// and an unknown period leaves the label empty.
			if (this.Peroid.Equals("day"))
				return "T + " + this.N + " 调仓";

			string info = null;
			switch (this.Peroid)
			{
				case "week":
					info = this.N + "周";
					break;
				case "month":
					if(this.N == 3)
						info = "1个季度";
					else if(this.N == 6)
						info = "半年";
					else if(this.N == 12)
						info = "1年";
					else
						info = this.N + "个月";
					break;
				case "quarter":
					if (this.N == 2)
						info = "半年";
					else if (this.N == 4)
						info = "1年";
					else
						info = this.N + "个季度" ;
					break;
				case "year":
					info = this.N + "年" ;
					break;
			}
			return "每" + info + (this.Tradeday == 0 ? "第一个交易日" : "最后一个交易日") + "调仓";
		}
	}
}
