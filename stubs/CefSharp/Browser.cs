// Stand-in for CefSharp's browser interfaces. No page is fetched and no script is run: navigation is
// kept as a history of addresses, and script calls answer that nothing was run.
using System.Threading.Tasks;

namespace CefSharp
{
    public interface IWebBrowser
    {
    }

    public interface IBrowser
    {
        bool CanGoBack { get; }
        bool CanGoForward { get; }
        IFrame MainFrame { get; }

        void GoBack();
        void GoForward();
        void Reload(bool ignoreCache);
    }

    public interface IFrame
    {
        bool IsMain { get; }

        void LoadUrl(string url);
        void ExecuteJavaScriptAsync(string code);
        Task<JavascriptResponse> EvaluateScriptAsync(string script);
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public object Result { get; set; }
        public string Message { get; set; }
    }

    public static class WebBrowserExtensions
    {
        /// <summary>
        /// The stand-in never zooms, so the level stays at the engine's default, 0.
        /// </summary>
        public static Task<double> GetZoomLevelAsync(this IWebBrowser browser)
        {
            return Task.FromResult(0.0);
        }
    }
}
