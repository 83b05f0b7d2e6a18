// Stand-in for CefSharp's cookies: a cookie manager that keeps the cookies set for each address and
// reports completion to the callback afterwards, off the caller's thread.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CefSharp
{
    public class Cookie
    {
        public string Domain { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public DateTime? Expires { get; set; }
    }

    public interface ISetCookieCallback : IDisposable
    {
        bool IsDisposed { get; }

        void OnComplete(bool success);
    }

    public interface ICookieManager
    {
        bool SetCookie(string url, Cookie cookie, ISetCookieCallback callback);
    }

    internal class CookieManager : ICookieManager
    {
        private readonly Dictionary<string, Cookie> cookies = new Dictionary<string, Cookie>();

        public bool SetCookie(string url, Cookie cookie, ISetCookieCallback callback)
        {
            bool success = Uri.IsWellFormedUriString(url, UriKind.Absolute) && !string.IsNullOrEmpty(cookie.Name);
            if (success)
            {
                lock (cookies)
                {
                    cookies[url + " " + cookie.Domain + " " + cookie.Name] = cookie;
                }
            }
            Task.Run(() =>
            {
                if (callback != null && !callback.IsDisposed)
                {
                    callback.OnComplete(success);
                }
            });
            // Always true here, even for a malformed address or a cookie without a name, which
            // only the callback learns of; CefSharp returns false for an invalid URL.
            return true;
        }
    }
}
