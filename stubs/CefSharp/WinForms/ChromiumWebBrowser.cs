// Stand-in for CefSharp's WinForms ChromiumWebBrowser: a plain control that shows no page. Load and
// the navigation calls record the address and raise the load events in the engine's order; the
// first address loads once the control's window exists, as the real browser's does.
using System;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private readonly StandInBrowser browser;
        private string address;
        private bool isBrowserCreated;

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public event EventHandler<AddressChangedEventArgs> AddressChanged;

        public ChromiumWebBrowser(string address)
        {
            this.address = address;
            browser = new StandInBrowser(this);
        }

        public ILifeSpanHandler LifeSpanHandler { get; set; }

        public IBrowser GetBrowser()
        {
            return browser;
        }

        public void Load(string url)
        {
            address = url;
            if (isBrowserCreated)
            {
                browser.LoadUrl(url);
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (isBrowserCreated)
            {
                return;
            }
            isBrowserCreated = true;
            // Called at once on the thread that creates the window; CefSharp calls it later, on
            // its own thread, once the browser exists.
            LifeSpanHandler?.OnAfterCreated(this, browser);
            if (!string.IsNullOrEmpty(address))
            {
                browser.LoadUrl(address);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                LifeSpanHandler?.OnBeforeClose(this, browser);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Every load succeeds here, so no LoadError is ever raised and no HTTP status is given, as
        /// CefSharp does for its loads.
        /// </summary>
        internal void RaiseLoadEvents(string url)
        {
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(true));
            AddressChanged?.Invoke(this, new AddressChangedEventArgs(url));
            FrameLoadStart?.Invoke(this, new FrameLoadStartEventArgs(browser));
            FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(browser));
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(false));
        }
    }
}
