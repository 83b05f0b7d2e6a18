/*
 * Embeds a Chromium browser in the WebViewContainer panel and creates it only when the panel first
 * becomes visible. Loaded subscribes to the panel's visibility changes. On the first visible
 * transition, initWebView builds the browser from the view model's ArticleUrl with the current
 * user's code appended. Each later visible transition reloads that same URL. The isWebViewInited
 * flag and the webView field carry this state between calls.
 */
using quant.Models;
using quant.ViewModels.Indicator;
using System.Windows;
using System.Windows.Controls;
using CefSharp;
using CefSharp.WinForms;
using System.Windows.Forms.Integration;

namespace quant.Views.Indicator {
    /// <summary>
    /// IndicatorContentView.xaml 的交互逻辑
    /// </summary>
    public partial class IndicatorContentView : UserControl {


        bool isWebViewInited = false;
        ChromiumWebBrowser webView;

        public IndicatorContentView() {
            InitializeComponent();
            this.Loaded += IndicatorContentView_Loaded;

        }

        private void IndicatorContentView_Loaded(object sender, RoutedEventArgs e)
        {

            WebViewContainer.IsVisibleChanged += WebViewContainer_IsVisibleChanged;
        }

        private void WebViewContainer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(WebViewContainer.IsVisible)
            {
                // The flag is set before initWebView runs. If the DataContext is not an
                // IndicatorContentViewModel at that moment, webView stays null and creation is not
                // retried; the null check below covers this.
                if (!isWebViewInited)
                {
                    isWebViewInited = true;

                    initWebView();
                }
                else
                {
                    if(webView != null)
                    {
                        IndicatorContentViewModel vm = WebViewContainer.DataContext as IndicatorContentViewModel;
                        if(vm != null)
                        {
                            // The query is appended as written. For example, an ArticleUrl ending
                            // in /post with user code 42 becomes
                            // .../post?user_code=42&hide_buttons=true.
                            webView.Load(vm.ArticleUrl + "?user_code=" + User.GetInstance().UserCode.ToString()+"&hide_buttons=true");
                        }
                    }
                }
            }
        }

        private void initWebView()
        {
            IndicatorContentViewModel vm = WebViewContainer.DataContext as IndicatorContentViewModel;
            if(vm != null)
            {
                WindowsFormsHost host = new WindowsFormsHost();
                // CefSharp allows only one initialization per process, so this check lets several
                // instances of this view share it.
                if (!Cef.IsInitialized)
                {
                    Cef.Initialize(new CefSharp.CefSettings());
                }

                webView = new ChromiumWebBrowser(vm.ArticleUrl + "?user_code=" + User.GetInstance().UserCode.ToString() + "&hide_buttons=true");

                webView.LifeSpanHandler = new BBS.BBSMainView.LifeSpanHandler();


                // ChromiumWebBrowser here is a WinForms control, so it needs a WindowsFormsHost to
                // appear inside the WPF panel.
                host.Child = webView;
                WebViewContainer.Children.Add(host);

            }

        }
    }
}
