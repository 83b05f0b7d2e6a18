/*
 * Hosts an embedded Chromium browser for the forum page inside a WPF control by way of a
 * WindowsFormsHost. On the first Loaded event it builds the browser, hands a WebViewHelper to the
 * view model, restores saved login cookies from the cache, and only then loads the page. It also
 * spins the refresh button while the view model reports that a page is loading. Each Loaded
 * subscribes the containing window to screen-change notifications, and Unloaded removes that
 * subscription. Popups are opened in the same browser rather than in new windows.
 */
using CefSharp;
using CefSharp.WinForms;
using quant.Utils;
using quant.ViewModels.BBS;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace quant.Views.BBS
{
    /// <summary>
    /// BBSMainView.xaml 的交互逻辑
    /// </summary>
    public partial class BBSMainView : UserControl
    {
        /// <summary>
        /// Created only once; the null check in Loaded stops a later Loaded event from building a
        /// second browser.
        /// </summary>
        private ChromiumWebBrowser webView;
        private WebViewHelper webViewHelper;
        private FrameworkElement refreshButton;
        /// <summary>
        /// Captured on Loaded so that Unloaded can remove the same handler from the same window.
        /// </summary>
        private Window window;
        private BBSMainViewModel vm;

        /// <summary>
        /// 解决弹弹窗问题的Handler
        /// </summary>
        internal class LifeSpanHandler : ILifeSpanHandler
        {
            /// <summary>
            /// Returning false lets the browser's default close proceed.
            /// </summary>
            public bool DoClose(IWebBrowser browserControl, IBrowser browser)
            {
                return false;
            }

            public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
            {

            }

            public void OnBeforeClose(IWebBrowser browser)
            {

            }

            public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
            {

            }

            public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
            {
                newBrowser = null;
                var chromiumWebBrowser = (ChromiumWebBrowser)browserControl;

                // Loads the popup's target in the current browser; returning true cancels the
                // popup itself, so newBrowser stays null.
                chromiumWebBrowser.Load(targetUrl);

                return true;
            }
        }

        public BBSMainView()
        {
            InitializeComponent();
            this.Loaded += BBSMainView_Loaded;
            this.Unloaded += BBSMainView_Unloaded;
        }

        private void BBSMainView_Unloaded(object sender, RoutedEventArgs e)
        {
            WindowMoveAmongScreens.RemoveWindowMoveToAnotherScreenHandler(window, OnScreenChange);
        }

        private void BBSMainView_Loaded(object sender, RoutedEventArgs e)
        {
            refreshButton = this.FindName("RefreshButton") as FrameworkElement;
            vm = this.DataContext as BBSMainViewModel;
            // vm must already be set here, because InitWebView calls into it.
            if (webView == null)
                InitWebView();
            window = Window.GetWindow(this);
            WindowMoveAmongScreens.AddWindowMoveToAnotherScreenHandler(window, OnScreenChange);
        }

        /// <summary>
        /// 屏幕变化
        /// </summary>
        private void OnScreenChange(System.Windows.Forms.Screen newScreen, System.Windows.Forms.Screen oldScreen)
        {
            // Only writes the new screen's relative ratio to the console.
            webViewHelper.ExecAction(() =>
            {
                Console.WriteLine("ratio: {0}", ScreenHelper.GetRelativeRatioByScreen(newScreen));
            });
        }


        /// <summary>
        /// 初始化WebView
        /// </summary>
        private void InitWebView()
        {
            var host = new WindowsFormsHost();

            // Cef can be initialized only once per process, so the flag check lets several browser
            // views share one initialization.
            if (!Cef.IsInitialized)
                Cef.Initialize(new CefSharp.CefSettings());

            // Starts with an empty address; InitCookies loads the forum page once the cookie step
            // has been handled.
            webView = new ChromiumWebBrowser("")
            {
                LifeSpanHandler = new LifeSpanHandler()
            };

            host.Child = webView;
            webViewHelper = new WebViewHelper(webView);
            // Requires the DataContext to be a BBSMainViewModel; otherwise vm is null here and
            // this call throws.
            vm.SetWebViewController(webViewHelper);
            var mainView = this.FindName("WebViewContainer") as Grid;
            mainView.Children.Add(host);

            InitCookies(webViewHelper);            
        
            vm.PropertyChanged += (sender, e) =>
            {
                if("IsPageLoading".Equals(e.PropertyName))
                {
                    // Reads the property back by reflection using the name from the event, so the
                    // value is whatever IsPageLoading holds when the handler runs.
                    bool isPageLoading = (bool)vm.GetType().GetProperty(e.PropertyName).GetValue(vm);
                    
                    // The RenderTransform and its animation are created and started on the UI
                    // thread through the dispatcher.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // While loading, the button turns 0 to 360 degrees every 0.8 s, forever.
                        // When loading stops, a new RotateTransform replaces the spinning one, and
                        // its zero-length auto-reversed run ends back at 0 degrees.
                        DoubleAnimation animation = new DoubleAnimation(0, 360, isPageLoading ? new Duration(TimeSpan.FromSeconds(0.8)) : new Duration(TimeSpan.FromSeconds(0)))
                        {
                            AutoReverse = isPageLoading ? false : true
                        };
                        
                        if (isPageLoading)
                        {
                            animation.RepeatBehavior = RepeatBehavior.Forever;
                        }

                        var rotateTransform = new RotateTransform();
                        refreshButton.RenderTransform = rotateTransform;
                        rotateTransform.BeginAnimation(RotateTransform.AngleProperty, animation);
                    });
                }
            };
        }

        /// <summary>
        /// 设置登录cookies
        /// </summary>
        private void InitCookies(WebViewHelper webViewHelper)
        {
            // 先尝试恢复Cookies
            Utils.ResourceManager.ResourceManager.RequestWithCacheDirectly("bbs", "login", null, (data) =>
            {
                // Both values come from the cached "bbs"/"login" entry. If either is empty the
                // cache entry is removed, but the cookie step below still runs with the values
                // that were read.
                string hZvp_2132_auth = JSONHelper.GetDataByName<string>(data, "hZvp_2132_auth", Newtonsoft.Json.Linq.JTokenType.String);
                string hZvp_2132_saltkey = JSONHelper.GetDataByName<string>(data, "hZvp_2132_saltkey", Newtonsoft.Json.Linq.JTokenType.String);
                if (string.IsNullOrEmpty(hZvp_2132_auth) || string.IsNullOrEmpty(hZvp_2132_saltkey))
                {
                    Utils.ResourceManager.ResourceManager.RemoveCache("bbs", "login");
                }

                // Both cookies are scoped to the forum domain and given a fixed far-future expiry.
                var setCookiesPromise = webViewHelper.SetCookies("http://bbs.portal.example/", new System.Collections.Generic.List<Cookie>
                {
                    new Cookie(){ Domain = "bbs.portal.example", Name = "hZvp_2132_auth", Value = hZvp_2132_auth, Expires = new DateTime(2090, 1, 1) },
                    new Cookie(){ Domain = "bbs.portal.example", Name = "hZvp_2132_saltkey", Value = hZvp_2132_saltkey, Expires = new DateTime(2090, 1, 1) }
                });

                // The first page load is chained to the cookie promise through the third callback
                // passed to Then.
                setCookiesPromise.Then(null, null, (res) =>
                {
                    webViewHelper.Browser.Load("http://bbs.portal.example/");
                });

            }, (error) =>
            {
                // When the cache request fails, the page is loaded without any cookies being
                // restored.
                webViewHelper.Browser.Load("http://bbs.portal.example/");
            });            
        }

        /// <summary>
        /// Forwards CefSharp's cookie-set completion result to a bool callback; Dispose does
        /// nothing and IsDisposed is always false.
        /// </summary>
        internal class SetCookieCallback : ISetCookieCallback
        {
            private Action<bool> callback;

            public bool IsDisposed => false;

            public void Dispose()
            {
                
            }

            public void OnComplete(bool success)
            {
                callback?.Invoke(success);
            }

            public SetCookieCallback(Action<bool> callback)
            {
                this.callback = callback;
            }
        }
    }
}
