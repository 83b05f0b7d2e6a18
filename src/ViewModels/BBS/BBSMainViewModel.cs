/*
 * Drives an embedded CefSharp browser page that has an address bar, reload and back/forward
 * buttons. The view model does nothing until SetWebViewController hands it the helper. From then
 * on, browser events push state into it: address changes fill Url, frame loads toggle
 * IsPageLoading and refresh the navigation flags, and the first finished load moves the inherited
 * state from loading to successful. The commands read the same helper and the captured main frame,
 * so a frame load must have started before they are used.
 */
using System;
using Newtonsoft.Json.Linq;

using quant.Utils;
using quant.ViewModels.common;
using quant.Models;
using CefSharp;
using System.Windows.Input;

namespace quant.ViewModels.BBS
{
    class BBSMainViewModel : StateViewModelBase
    {
        private WebViewHelper webViewHelper;
        private IFrame mainFrame;

        private string url;
        public string Url
        {
            set
            {
                url = value;
                NotifyPropertyChanged("Url");
            }
            get
            {
                return url;
            }
        }

        private bool isPageLoading;
        public bool IsPageLoading
        {
            get
            {
                return isPageLoading;
            }
            set
            {
                isPageLoading = value;
                NotifyPropertyChanged("IsPageLoading");
            }
        }

        public bool CanGoBack
        {
            get
            {
                // Computed from the live browser rather than stored, so the view updates it only
                // when the frame-load handlers below raise its notification. Returns false before
                // a controller is set.
                return webViewHelper == null ? false: webViewHelper.Browser.GetBrowser().CanGoBack;
            }
        }

        public bool CanGoForward
        {
            get
            {
                return webViewHelper == null ? false : webViewHelper.Browser.GetBrowser().CanGoForward;
            }
        }

        public BBSMainViewModel()
        {
            // Starts in the loading state; the first FrameLoadEnd from the helper moves it to
            // successful.
            IsLoading = true;
        }

        public void SetWebViewController(WebViewHelper webViewHelper)
        {
            this.webViewHelper = webViewHelper;

            this.webViewHelper.FrameLoadStart += (sender, e) => {
                // Captures the main frame once, on the first frame load start. LoadUrlCmd uses
                // this reference, so it cannot run before this point.
                if (mainFrame == null)
                {
                    mainFrame = webViewHelper.Browser.GetBrowser().MainFrame;
                }
            };

            this.webViewHelper.FrameLoadEnd += (sender, e) =>
            {
                // Only the first finished load changes the state; later loads leave it as
                // successful.
                if (!IsSuccessful)
                {
                    IsSuccessful = true;
                }
            };

            //监听地址栏地址
            this.webViewHelper.Browser.AddressChanged += (sender, e) =>
            {
                Url = e.Address;
            };

            //监听WebView加载状态
            this.webViewHelper.Browser.FrameLoadStart += (sender, e) =>
            {
                IsPageLoading = true;

                // CanGoBack and CanGoForward have no setters, so these notifications are what make
                // the view re-read them after each navigation step.
                NotifyPropertyChanged("CanGoBack");
                NotifyPropertyChanged("CanGoForward");
            };
            this.webViewHelper.Browser.FrameLoadEnd += (sender, e) =>
            {
                IsPageLoading = false;

                NotifyPropertyChanged("CanGoBack");
                NotifyPropertyChanged("CanGoForward");
            };
        }

        public ICommand LoadUrlCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Console.WriteLine("load url: {0}", url);
                    // Loads whatever text the address bar has bound to Url. AddressChanged also
                    // overwrites that text after each navigation.
                    mainFrame.LoadUrl(url);
                });
            }
        }

        public ICommand RefreshCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Passing false keeps the cache, so this is a normal reload rather than one
                    // that bypasses cached content.
                    webViewHelper.Browser.GetBrowser().Reload(false);
                });
            }
        }

        public ICommand GoBackwardCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Checked again when the command runs, so it does nothing when there is no
                    // history, whatever the bound flag showed.
                    if (webViewHelper.Browser.GetBrowser().CanGoBack)
                    {
                        webViewHelper.Browser.GetBrowser().GoBack();
                    }
                    
                });
            }
        }

        public ICommand GoForwardCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (webViewHelper.Browser.GetBrowser().CanGoForward)
                    {
                        webViewHelper.Browser.GetBrowser().GoForward();
                    }
                    
                });
            }
        }
    }
}
