/*
 * Describes one backtest case, a stock symbol and a year, and derives the case's time window in
 * Unix seconds from the year. Reading JSON keeps only the year of end_time, and writing JSON
 * recomputes start_time and end_time from that year. The selectable years, 2005 through the
 * current year, are built once, when the type is first used.
 */
using Newtonsoft.Json.Linq;
using quant.Utils;
using System;
using System.Collections.Generic;

namespace quant.Models
{
    /**
    * 指标需要运行的测试案例，{ "stockname": "贵州茅台", "symbol": "SHSE.600519", "name": "2017", "start_time": 1483200000, "end_time": 1509379179 }
    */
    class IndicatorTestCase
    {
        public string Symbol;
        public string Stockname;
        public int Year;
        private static List<string> stringYears;
        private static List<int> intYears;
        /// <summary>
        /// 用来反映当年年底最后一天和现在的最近一个整点小时的描述时间
        /// </summary>
        public int EndTime
        {
            get
            {
                // For the current year, the end comes from DateTimeHelper.GetThisHourUnixTime.
                // Earlier years end at 00:00 on 31 December, counted from 1970-01-01 with no zone
                // adjustment, so 2017 gives 1514678400.
                if (Year == DateTime.Now.Year)
                {
                    return DateTimeHelper.GetThisHourUnixTime();
                }
                else
                {
                    return (int)(new DateTime(Year, 12, 31) - new DateTime(1970, 1, 1)).TotalSeconds;
                }
            }

        }

        /// <summary>
        /// 一年秒数  
        /// </summary>
        public int StartTime
        {
            get
            {
                // The window is always 365 days, so for 2017 it starts at 1514678400 − 31536000 =
                // 1483142400, which is 00:00 on 31 December 2016.
                return EndTime - 365 * 24 * 60 * 60;
            }
        }

        /// <summary>
        /// Runs once per process, so the current year in these lists is fixed at first use and does
        /// not advance while the program keeps running.
        /// </summary>
        static IndicatorTestCase()
        {
            stringYears = new List<string>();
            intYears = new List<int>();
            int yearBegin = 2005;
            int yearEnd = DateTime.Now.Year;
            for (int year = yearBegin; year <= yearEnd; year++)
            {
                stringYears.Add(year + "");
                intYears.Add(year);
            }
        }

        /// <summary>
        /// 获取默认的字符串类型的可供选择的年份
        /// </summary>
        public static List<string> GetDefaultAvailableStringYears()
        {
            // Returns the shared static list itself, so a caller that changes it changes it for
            // every caller.
            return stringYears;
        }

        /// <summary>
        /// 获取默认的整数类型的可供选择的年份
        /// </summary>
        public static List<int> GetDefaultAvailableIntYears()
        {
            return intYears;
        }

        /// <summary>
        /// 指标单元测试用例的默认构造函数
        /// </summary>
        public IndicatorTestCase()
        {
            Year = 2017;
        }

        /// <summary>
        /// 指标单元测试用例的构造函数
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="stockname"></param>
        /// <param name="year"></param>
        public IndicatorTestCase(string symbol, string stockname, int year)
        {
            Symbol = symbol;
            Stockname = stockname;
            Year = year;
        }

        /// <summary>
        /// 用来描述该回测案例的描述
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "symbol: " + Symbol + " Stockname: " + Stockname + " Year: " + Year;
        }

        /// <summary>
        /// 将该回测案例对象格式化成符合SIP的JSON格式
        /// </summary>
        /// <returns></returns>
        public JObject ToJSON()
        {
            return new JObject
            {
                { "start_time", StartTime },
                {"end_time",  EndTime },
                {"stockname", Stockname },
                {"symbol", Symbol }
            };
        }

        /// <summary>
        /// 将解析好的JSON数据格式化为结构化的对象
        /// </summary>
        /// <param name="jt">指定的解析好的JSON数据</param>
        /// <returns>指标的测试案例对象</returns>
        public static IndicatorTestCase GetIndicatorTestCaseByJSON(JToken jt)
        {
            // symbol and end_time are required, and stockname falls back to the symbol. start_time
            // is not read, because StartTime is recomputed from Year.
            return new IndicatorTestCase
            {
                Symbol = jt["symbol"].ToString(),
                Stockname = jt["stockname"] == null ? jt["symbol"].ToString() : jt["stockname"].ToString(),
                Year = DateTimeHelper.ConvertUnixTimeToDateTime((long)jt["end_time"]).Year
            };
        }
    }
}
