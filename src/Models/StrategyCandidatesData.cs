/*
 * Holds a strategy's stock-pool filter: which boards and ST classes to include, the limit-up and
 * limit-down buy and sell rules, and an optional ban on recently listed shares. An instance starts
 * from defaults or from JSON and is edited through the add and remove methods. ToJSON writes it
 * back, and the Get…String methods summarise the current lists and flags as Chinese display text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace quant.Models
{
    class StrategyCandidatesData : JSONData
    {
        public List<string> Board;
        public List<string> ST;
        /// <summary>
        /// These two flags are never read from JSON and are written as true whenever ToJSON runs
        /// with type 0.
        /// </summary>
        public readonly bool HoldDownLimit = true;
        public readonly bool IgnoreUpLimit = true;
        public bool HoldUpLimit;
        public bool IgnoreDownLimit;
        public bool IgnoreNewShares;
        /// <summary>
        /// Period and count of the new-share ban; they only take effect when IgnoreNewShares is
        /// true.
        /// </summary>
        public string AfterIPOPeroid = "month";
        public int AfterIPOCount = 1;

        public StrategyCandidatesData()
        {
            // The defaults list every board and every ST class, which the summary methods report
            // as selecting all.
            Board = new List<string>{ "SH", "SZ", "CYB", "ZXB" };
            ST = new List<string>{ "NORMAL", "ST", "*ST" };
            HoldUpLimit = false;
            IgnoreDownLimit = false;
        }

        public StrategyCandidatesData(JToken jt)
        {
            JToken jtoken = jt["board"];
            // A missing or null list falls back to the full default, but an empty JSON array gives
            // an empty list, which the summaries report as nothing selected.
            if (jtoken == null || jtoken.Type.Equals(JTokenType.Null))
                Board = new List<string>() { "SH", "SZ", "CYB", "ZXB" };
            else
            {
                Board = new List<string>();
                foreach (var jsub in jtoken)
                    Board.Add(jsub.ToString());
            }

            jtoken = jt["st"];
            if (jtoken == null || jtoken.Type.Equals(JTokenType.Null))
                ST = new List<string>() { "NORMAL", "ST", "*ST" };
            else
            {
                ST = new List<string>();
                foreach (var jsub in jtoken)
                    ST.Add(jsub.ToString());
            }

            jtoken = jt["ignoredownlimit"];
            IgnoreDownLimit = ( jtoken == null || !jtoken.Type.Equals(JTokenType.Boolean) ) ? false : (bool) jtoken;

            jtoken = jt["holduplimit"];
            HoldUpLimit = (jtoken == null || !jtoken.Type.Equals(JTokenType.Boolean)) ? false : (bool)jtoken;

            jtoken = jt["afteripo"];
            // The mere presence of this object turns the ban on. Its period and n keys are read
            // without checks, so both must exist and n must convert to an int.
            if (jtoken != null && !jtoken.Type.Equals(JTokenType.Null))
            {
                IgnoreNewShares = true;
                AfterIPOPeroid = jtoken["period"].ToString();
                AfterIPOCount = (int) jtoken["n"];
            }
        }

        public override JToken ToJSON(int type = 0)
        {
            JObject jo = new JObject();

            JArray jtBoard = new JArray();
            foreach (string bd in Board)
                jtBoard.Add(bd);
            jo["board"] = jtBoard;

            JArray jtST = new JArray();
            foreach (string stType in ST)
                jtST.Add(stType);
            jo["st"] = jtST;

            // The ban is written only when enabled, so a disabled ban round-trips as absent and
            // the JSON constructor leaves it off.
            if (IgnoreNewShares)
                jo["afteripo"] = new JObject {
                    {"period", AfterIPOPeroid},
                    {"n", AfterIPOCount}
                };

            // Type 0 adds all four limit flags; any other type writes only the lists and the
            // optional ban.
            if (type == 0)
            {
                jo["ignoredownlimit"] = IgnoreDownLimit;
                jo["ignoreuplimit"] = IgnoreUpLimit;
                jo["holduplimit"] = HoldUpLimit;
                jo["holddownlimit"] = HoldDownLimit;
            }

            return jo;
        }

        public int AddBoardByName(string boardName)
        {
            // Keeps names unique and always returns 0; the name is not checked against the known
            // boards.
            if (Board.IndexOf(boardName) < 0)
            {
                Board.Add(boardName);
            }

            return 0;
        }

        public int RemoveBoardByName(string boardName)
        {
            int idx = Board.IndexOf(boardName);
            if (idx >= 0)
            {
                Board.RemoveAt(idx);
            }

            // Returns -1 whenever the list is empty afterwards, even if the name was not present;
            // the list is left empty either way.
            return Board.Count <= 0 ? -1 : 0;
        }

        public int AddSTByName(string stName)
        {
            if (ST.IndexOf(stName) < 0)
            {
                ST.Add(stName);
            }

            return 0;
        }

        public int RemoveSTByName(string stName)
        {
            int idx = ST.IndexOf(stName);
            if (idx >= 0)
            {
                ST.RemoveAt(idx);
            }

            // Same contract as RemoveBoardByName: -1 means no ST class remains.
            return ST.Count <= 0 ? -1 : 0;
        }

        public string GetNameByBoardType(string boardType)
        {
            switch (boardType)
            {
                case "SH":
                    return "沪市";
                case "SZ":
                    return "深市";
                case "ZXB":
                    return "中小板";
                case "CYB":
                    return "创业板";
                default:
                    return "";
            }
        }

        public string GetBoardString(int type = 0)
        {
            string[] boardlist = new string[]{"SH", "SZ", "ZXB", "CYB"
            ,
        };
            // The text depends on the count. Four entries read as all boards, and a single entry
            // names that board alone. Two or three entries name the missing boards in the fixed
            // order SH, SZ, ZXB, CYB, so Board {SH, SZ} excludes ZXB and then CYB.
            if (Board.Count == 4)
                return "选择所有板块股票";
            else if (Board.Count >= 2)
            {
                List<string> rejectBoardNames = new List<string>();
                foreach (string bd in boardlist)
                {
                    if (Board.IndexOf(bd) < 0)
                        rejectBoardNames.Add(GetNameByBoardType(bd));
                }
                return "不选" + string.Join("和", rejectBoardNames) + "股票";
            }
            else if (Board.Count > 0)
            {
                return "只选" + GetNameByBoardType(Board[0]) + "股票";
            }
            else
                return "未选择板块";
        }

        public string GetSTString(int type = 0)
        {
            // Assumes the three default classes. With two entries, the absent one is named, and
            // NORMAL absent gives the only-ST-and-*ST text. With one entry, NORMAL alone reads as
            // excluding both ST and *ST.
            if (ST.Count == 3)
                return "选择所有类型的股票";
            else if (ST.Count == 2)
            {
                if (ST.IndexOf("ST") < 0)
                    return "不选ST股票";
                else if (ST.IndexOf("*ST") < 0)
                    return "不选*ST股票";
                else
                    return "只选ST和*ST股票";
            }
            else if (ST.Count == 1)
            {
                if (ST.IndexOf("ST") > -1)
                    return "只选ST股票";
                else if (ST.IndexOf("*ST") > -1)
                    return "只选*ST股票";
                else
                    return "不选ST和*ST股票";
            }
            else
                return "未选择任何类型的股票";
        }

        public string GetBuyRestrictString(int type = 0)
        {
            string info = null;
            // The limit-up clause is always present; the limit-down clause is added only when
            // IgnoreDownLimit is set.
            if (IgnoreDownLimit)
            {
                info = "不买涨停的股票；不买跌停的股票";
            }
            else
            {
                info = "不买涨停的股票";
            }

            if (IgnoreNewShares)
            {
                string ipoPeriodInfo = null;
                switch (AfterIPOPeroid)
                {
                    case "week":
                        ipoPeriodInfo = AfterIPOCount + "周";
                        break;
                    case "month":
                        // Round month counts become larger units: 3 becomes a quarter, 6 half a
                        // year and 12 a year.
                        if (AfterIPOCount == 3)
                            ipoPeriodInfo = "1个季度";
                        else if (AfterIPOCount == 6)
                            ipoPeriodInfo = "半年";
                        else if (AfterIPOCount == 12)
                            ipoPeriodInfo = "1年";
                        else
                            ipoPeriodInfo = AfterIPOCount + "个月";
                        break;
                    case "quarter":
                        // Likewise, 2 quarters read as half a year and 4 as a year. An unknown
                        // period leaves the label null, which concatenates as empty text.
                        if (AfterIPOCount == 2)
                            ipoPeriodInfo = "半年";
                        else if (AfterIPOCount == 4)
                            ipoPeriodInfo = "1年";
                        else
                            ipoPeriodInfo = AfterIPOCount + "个季度";
                        break;
                    case "year":
                        ipoPeriodInfo = AfterIPOCount + "年";
                        break;
                }
                info += "；不买上市" + ipoPeriodInfo + "内的股票";
            }
            return info;
        }

        public string GetSellRestrictString(int type = 0)
        {
            // The limit-down clause is always present; HoldUpLimit adds the limit-up clause.
            if (HoldUpLimit)
            {
                return "不卖跌停的股票；不卖涨停的股票";
            }
            return "不卖跌停的股票";
        }
    }
}
