/*
 * Strips everything up to and including the first " - " from a name, so "A - B - C" becomes "B -
 * C".
 */
using System.Text.RegularExpressions;

namespace quant.Utils
{
    class StrategyNameHelper
    {
        public static string GetStrategyName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            Match match1 = Regex.Match(name, @"[\s\S]+? - ");
            // Regex.Match never returns null; when nothing matches, Value is empty and
            // Substring(0) returns the whole name.
            if (match1 != null)
            {
                return name.Substring(match1.Value.Length);
            }
            return name;
        }
    }
}
