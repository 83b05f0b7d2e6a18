/*
 * Describes a stock list's sort order as a single-key JSON object. The key is the field to sort
 * by, and the value is 1 for ascending or 0 for descending.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace quant.Models
{
    class StrategySortData : JSONData
    {
        public string SortType;
        public bool IsAscending;

        public StrategySortData()
        {
            SortType = "outstanding_cap";
            IsAscending = true;
        }

        public StrategySortData(JToken jt)
        {
            // The token must be a non-empty JSON object, and only its first property counts. An
            // integer above 0 means ascending and 0 or below means descending, while a non-integer
            // value defaults to ascending.
            JObject jo = (JObject)jt;
            SortType = jo.Properties().Select(p => p.Name).FirstOrDefault();
            IsAscending = jt[SortType].Type.Equals(JTokenType.Integer) ? (int)jt[SortType] > 0 : true;
        }

        public StrategySortData(string sortType, bool isAscending)
        {
            SortType = sortType;
            IsAscending = isAscending;
        }

        public override JToken ToJSON(int type = 0)
        {
            return new JObject { { SortType, IsAscending ? 1 : 0 } };
        }

        /// <summary>
        /// Maps the known sort fields to Chinese labels; any other field gives an empty string.
        /// </summary>
        public string GetSortTypeName()
        {
            switch (SortType)
            {
                case "pe":
                    return "市盈率";
                case "pb":
                    return "市净率";
                case "total_cap":
                    return "总市值";
                case "outstanding_cap":
                    return "流通市值";
                case "total_shares":
                    return "总股本";
                case "outstanding_shares":
                    return "流通股本";
                case "price":
                    return "股票价格";
                case "turnover":
                    return "换手率";
                default:
                    return "";
            }
        }

        public string GetIsAscendingName()
        {
            return !IsAscending ? "从高到低" : "从低到高";
        }
    }
}
