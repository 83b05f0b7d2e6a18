/*
 * Maps service names to fixed base URLs. GetHost looks a name up and passes the URL through
 * GetAddress, which swaps its scheme, host and port for the ServerAddress setting when one is set.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using quant.Properties;

namespace quant.Utils.ResourceManager
{
    class Hosts
    {
        private static Dictionary<string, string> _hosts = new Dictionary<string, string>
        {
            { "hostQuant", "http://203.0.113.10:12110/v1" },
            { "hostFeedback", "http://203.0.113.10:12029/v1" },
            { "hostUnlockArticles:", "http://203.0.113.20:12150/v1" },
            { "hostAuth", "http://203.0.113.10:12010" },
            { "hostWatchlist", "http://203.0.113.10:11603/v1" },
            { "hostKline", "http://203.0.113.10:12110/v1" },
            { "backtrackHost", "http://203.0.113.20:12150/v1" },
            { "evratorPay", "http://api.pay.example/v1" },
            { "evratorPayApple", "http://apple.pay.example/v1" },
            { "ips", "http://api.trader.example:11603/v1" },
            { "hostUpdate", "http://203.0.113.20:12150/v1" },
        };

        public static string GetHost(string hostName)
        {
            // The lookup is exact and case-sensitive, and an unknown name gives an empty string
            // rather than an exception.
            if (_hosts.ContainsKey(hostName))
                return GetAddress(_hosts[hostName]);
            return string.Empty;
        }

        /// <summary>
        /// With the ServerAddress setting set, the scheme, host and port of a fixed address give way
        /// to it and the rest stays: "http://203.0.113.20:12150/v1" becomes "http://localhost:12150/v1".
        /// </summary>
        public static string GetAddress(string url)
        {
            if (string.IsNullOrEmpty(Settings.Default.ServerAddress))
                return url;
            // The pattern matches the scheme, "://" and everything up to the first slash. Trailing
            // slashes are trimmed from the setting so the kept path's slash is not doubled. Only
            // lowercase schemes match; any other URL is returned unchanged.
            return Regex.Replace(url, "^[a-z]+://[^/]+", Settings.Default.ServerAddress.TrimEnd('/'));
        }
    }
}
