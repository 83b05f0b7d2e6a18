// Stand-in for CefSharp's Cef and CefSettings: the browser engine is not started; Cef only keeps
// whether it was initialized and holds the global cookie manager.
using System;

namespace CefSharp
{
    public class CefSettings
    {
    }

    public static class Cef
    {
        private static readonly CookieManager globalCookieManager = new CookieManager();

        public static bool IsInitialized { get; private set; }

        public static bool Initialize(CefSettings settings)
        {
            if (IsInitialized)
            {
                throw new InvalidOperationException("Cef can only be initialized once per process.");
            }
            IsInitialized = true;
            return true;
        }

        public static void Shutdown()
        {
            IsInitialized = false;
        }

        public static ICookieManager GetGlobalCookieManager()
        {
            return globalCookieManager;
        }
    }
}
