// Stand-in for the browser and main frame behind CefSharp's ChromiumWebBrowser: keeps the history of
// addresses and hands each navigation to the control, one after another, off the caller's thread.
using System.Collections.Generic;
using System.Threading.Tasks;
using CefSharp.WinForms;

namespace CefSharp
{
    internal class StandInBrowser : IBrowser, IFrame
    {
        private readonly ChromiumWebBrowser control;
        private readonly List<string> history = new List<string>();
        private int current = -1;
        private Task navigations = Task.FromResult(0);

        public StandInBrowser(ChromiumWebBrowser control)
        {
            this.control = control;
        }

        public bool CanGoBack
        {
            get { lock (history) { return current > 0; } }
        }

        public bool CanGoForward
        {
            get { lock (history) { return current < history.Count - 1; } }
        }

        public IFrame MainFrame
        {
            get { return this; }
        }

        public bool IsMain
        {
            get { return true; }
        }

        public void GoBack()
        {
            lock (history)
            {
                if (current > 0)
                {
                    Navigate(history[--current]);
                }
            }
        }

        public void GoForward()
        {
            lock (history)
            {
                if (current < history.Count - 1)
                {
                    Navigate(history[++current]);
                }
            }
        }

        /// <summary>
        /// ignoreCache is ignored here, as nothing is cached; in CefSharp, true reloads without
        /// using the cache.
        /// </summary>
        public void Reload(bool ignoreCache)
        {
            lock (history)
            {
                if (current >= 0)
                {
                    Navigate(history[current]);
                }
            }
        }

        public void LoadUrl(string url)
        {
            lock (history)
            {
                history.RemoveRange(current + 1, history.Count - current - 1);
                history.Add(url);
                current++;
                Navigate(url);
            }
        }

        /// <summary>
        /// The code is dropped here; CefSharp runs it in the frame without waiting for its result.
        /// </summary>
        public void ExecuteJavaScriptAsync(string code)
        {
        }

        public Task<JavascriptResponse> EvaluateScriptAsync(string script)
        {
            return Task.FromResult(new JavascriptResponse { Success = false, Message = "The browser stand-in runs no script." });
        }

        private void Navigate(string url)
        {
            navigations = navigations.ContinueWith(t => control.RaiseLoadEvents(url), TaskScheduler.Default);
        }
    }
}
