/*
 * Formats numbers with Chinese or English magnitude suffixes or as percentages, and pulls numeric
 * values out of free text.
 */
using System.Text.RegularExpressions;

namespace quant.Utils
{
    class NumberHelper
    {
        /// <summary>
        /// Divides by the largest unit at or below the number. For example, 123456789 with
        /// fixedCount 2 is under 1e12, so it becomes 1.23 followed by 亿. Negative values always
        /// take the first branch and get no suffix.
        /// </summary>
        public static string GetChineseNumberString(double number, int fixedCount)
        {
            string numberString = null;
            if (number < 10000D)
            {
                // 小于1万
                numberString = number.ToString("f" + fixedCount);
            }
            else if (number < 100000000D)
            {
                // 小于1亿
                numberString = (number / 10000D).ToString("f" + fixedCount) + "万";
            }
            else if (number < 1000000000000D)
            {
                // 小于1兆
                numberString = (number / 100000000D).ToString("f" + fixedCount) + "亿";
            }
            else
            {
                // 大于等于1兆
                numberString = (number / 1000000000000D).ToString("f" + fixedCount) + "万亿";
            }
            return numberString;
        }

        /// <summary>
        /// Uses the same scheme in thousands: 1500 gives 1.50K with the default two decimals.
        /// </summary>
        public static string GetEnglishNumberString(double number, int fixedCount = 2)
        {
            string numberString = null;
            if (number < 1000D)
            {
                // 小于1k
                numberString = number.ToString("f" + fixedCount);
            }
            else if (number < 1000000D)
            {
                // 小于1M
                numberString = (number / 1000D).ToString("f" + fixedCount) + "K";
            }
            else if (number < 1000000000D)
            {
                // 小于1G
                numberString = (number / 1000000D).ToString("f" + fixedCount) + "M";
            }
            else
            {
                // 大于1G
                numberString = (number / 1000000000D).ToString("f" + fixedCount) + "G";
            }
            return numberString;
        }

        /// <summary>
        /// Expects a fraction: 0.1234 gives 12.34%.
        /// </summary>
        public static string GetPercentNumberString(double number, int fixedCount = 2)
        {
            return (number * 100).ToString("f" + fixedCount) + "%";
        }

        //字符串转浮点数
        public static double ParseFloat(string number) {
            // Every digit run, each with an optional decimal part, is joined, so 1,234.5 becomes
            // 1234.5. If the join does not parse, only the first run is used: 1.5-2.5 joins to
            // 1.52.5, so 1.5 is returned.
            Regex r = new Regex(@"\d+\.?\d*");
            MatchCollection mc = r.Matches(number);
            string NumString = string.Empty;
            for (int i = 0; i < mc.Count; i++)
            {
                NumString += mc[i];
            }
            double parsed;
            if (mc.Count > 1 && !double.TryParse(NumString, out parsed))
            {
                NumString = mc[0].Value;
            }
            // A minus sign directly before the first run makes the result negative. Text with no
            // digits leaves an empty string, which double.Parse rejects with a FormatException.
            if (mc.Count > 0 && mc[0].Index > 0 && number[mc[0].Index - 1] == '-')
            {
                NumString = "-" + NumString;
            }
            return double.Parse(NumString);
        }
        public static int ParseInt(string number)
        {
            // The cast truncates toward zero, so -2.7 becomes -2.
            return (int)ParseFloat(number);
        }

    }
}
