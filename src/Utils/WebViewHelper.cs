/*
 * Wraps a ChromiumWebBrowser so callers can run JavaScript or actions without waiting for the page
 * themselves. Two flags track readiness: isPageLoaded follows LoadingStateChanged, and
 * isMainFrameLoaded follows the main frame's FrameLoadStart and FrameLoadEnd. Calls made before
 * both flags are true go into a locked pending list, and whichever handler sees the second flag
 * become true drains that list in order. On the first main-frame load the browser's zoom level is
 * read and stored before the frame counts as loaded. SetCookies writes cookies through the global
 * CEF cookie manager and merges the per-cookie results into one promise.
 */
using CefSharp;
using CefSharp.WinForms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace quant.Utils
{
    /// <summary>
    /// Each instance attaches its own handlers in the constructor, so a browser should be wrapped
    /// once.
    /// </summary>
    class WebViewHelper
    {
        ChromiumWebBrowser browser;
        public ChromiumWebBrowser Browser { get { return browser; } }

        /// <summary>
        /// NaN means the zoom has not been read yet; the FrameLoadEnd handler uses it to detect the
        /// first main-frame load.
        /// </summary>
        double originalZoomLevel = Double.NaN;
        public double OriginalZoomLevel { get { return originalZoomLevel; } }

        public delegate void BrowserLoadStartHandler(object sender, LoadingStateChangedEventArgs e);
        public event BrowserLoadStartHandler BrowserLoadStart;

        public delegate void BrowserLoadEndHandler(object sender, LoadingStateChangedEventArgs e);
        public event BrowserLoadEndHandler BrowserLoadEnd;

        public delegate void FrameLoadStartHandler(object sender, FrameLoadStartEventArgs e);
        public event FrameLoadStartHandler FrameLoadStart;

        public delegate void FrameLoadEndHandler(object sender, FrameLoadEndEventArgs e);
        public event FrameLoadEndHandler FrameLoadEnd;

        /// <summary>
        /// Both must be true for a call to run at once; any new load resets one of them, so calls
        /// made during a reload are queued again.
        /// </summary>
        bool isMainFrameLoaded = false, isPageLoaded = false;

        /// <summary>
        /// Accessed only under a lock on itself, in PushAction and ExecAllPendingActions.
        /// </summary>
        List<PendingAction> pendingActions = new List<PendingAction>();

        // constructor
        public WebViewHelper(ChromiumWebBrowser browser) {
            // A null browser fails construction with a plain Exception.
            this.browser  = browser ?? throw new Exception();

            this.browser.LoadingStateChanged += (sender, args) => {
                if(args.IsLoading) {
                    // page loading
                    Console.WriteLine("webview page is loading...");
                    isPageLoaded = false;
                    BrowserLoadStart?.Invoke(sender, args);
                } else {
                    // page load end
                    Console.WriteLine("webview page is loaded.");
                    isPageLoaded = true;
                    // If the main frame is not done yet, the FrameLoadEnd handler drains the queue
                    // later instead.
                    if(isMainFrameLoaded) {
                        ExecAllPendingActions();
                    }
                    BrowserLoadEnd?.Invoke(sender, args);
                }
            };

            this.browser.FrameLoadStart += (sender, args) => {
                // Subframe loads are ignored, so iframes never change the readiness flags.
                if(args.Frame.IsMain) {
                    Console.WriteLine("webview main frame start load...");
                    isMainFrameLoaded = false;
                    FrameLoadStart?.Invoke(sender, args);
                }
            };

            this.browser.FrameLoadEnd += (sender, args) => {
                if(args.Frame.IsMain) {
                    Console.WriteLine("wevview main frame is loaded.");
                    // On the first load the zoom read is awaited inside a timer callback, and the
                    // frame is marked loaded only after it, so queued work waits until
                    // OriginalZoomLevel is known.
                    if (Double.IsNaN(originalZoomLevel)) { //if it's the first time the page loaded
                        TimerHelper.SetTimeout(async () => {
                            this.originalZoomLevel = await this.browser.GetZoomLevelAsync();
                            isMainFrameLoaded = true;
                            ExecAllPendingActions();
                            FrameLoadEnd?.Invoke(sender, args);
                        }, 1, true);
                    } else {
                        isMainFrameLoaded = true;
                        // In both branches the queue is drained before FrameLoadEnd is raised, so
                        // subscribers see queued scripts already dispatched.
                        ExecAllPendingActions();
                        FrameLoadEnd?.Invoke(sender, args);
                    }
                }
            };
        }

        // javascript action
        // refer to: http://cefsharp.github.io/api/67.0.0/html/M_CefSharp_IFrame_EvaluateScriptAsync.htm
        public void EvalJSWithResult(string jsString, Action<object> successCallback) {
            // When not ready, the script and callback are queued and evaluated by the next drain.
            if (isMainFrameLoaded && isPageLoaded) {
                ExecJsWithResult(jsString, successCallback);
            } else {
                PushAction(jsString, successCallback);
            }
        }
        public void EvalJSWithoutResult(string jsString) {
            if (isMainFrameLoaded && isPageLoaded) {
                ExecJsWithoutResult(jsString);
            } else {
                PushAction(jsString, null);
            }
        }

        // exec an action
        public void ExecAction(Action action) {
            if (isMainFrameLoaded && isPageLoaded) {
                // A null action does nothing when ready.
                action?.Invoke();
            } else {
                PushAction(action, null);
            }
        }

        // set cookies
        public Promise<bool,string> SetCookies(string url, IEnumerable<Cookie> cookies) {
            // Builds one promise per cookie, each settled by the cookie manager's callback, then
            // wraps their combination.
            var cookieManager = Cef.GetGlobalCookieManager();
            var promises = new List<Promise<bool,string>>();
            foreach (var cookie in cookies) {
                promises.Add(new Promise<bool,string>((resolve, reject) => {
                    // A failed write reports only the fixed string "error", not which cookie
                    // failed.
                    cookieManager.SetCookie(url, cookie, new SetCookieCallback((success) => {
                        if (success)
                            resolve(true);
                        else
                            reject("error");
                    }));
                }));
            }
            // Resolves with true once Promise.All over the per-cookie promises resolves, and
            // passes on the error from its rejection handler.
            return new Promise<bool,string>((resolve, reject) => {
                Promise<bool,string>.All(promises).Then((List<bool> data) => {
                    resolve(true);
                }, (string error) => {
                    reject(error);
                });
            });
        }

        // clases

        class PendingAction
        {
            /// <summary>
            /// Null for entries built from an Action; ExecAllPendingActions checks Action first to
            /// tell the two kinds apart.
            /// </summary>
            public string JsString;
            public Action Action;
            public Action<object> SuccessCallback;
            public PendingAction(string jsString, Action<object> successCallback) {
                this.JsString = jsString;
                this.Action = null;
                this.SuccessCallback = successCallback;
            }
            public PendingAction(Action action, Action<object> successCallback) {
                this.JsString = null;
                this.Action = action;
                this.SuccessCallback = successCallback;
            }
        }

        class SetCookieCallback : ISetCookieCallback
        {
            /// <summary>
            /// IsDisposed is always false and Dispose does nothing, so the callback object holds no
            /// resources.
            /// </summary>
            public bool IsDisposed { get { return false; } }
            Action<bool> callback;
            public void Dispose() { }
            public void OnComplete(bool success) {
                this.callback?.Invoke(success);
            }
            public SetCookieCallback(Action<bool> callback) {
                this.callback = callback;
            }
        }

        void PushAction(string jsString, Action<object> act) { lock (pendingActions) pendingActions.Add(new PendingAction(jsString, act)); }
        void PushAction(Action action, Action<object> act) { lock (pendingActions) pendingActions.Add(new PendingAction(action, act)); }
        void ExecAllPendingActions() {
            // Rechecks readiness because a new load may have started between the triggering event
            // and this call.
            if (!isMainFrameLoaded || !isPageLoaded) return;
            // The list is copied and cleared before the loop, so work enqueued while it runs stays
            // queued for the next drain.
            List<PendingAction> actions;
            lock (pendingActions) {
                if (pendingActions.Count <= 0) return;
                actions = new List<PendingAction>(pendingActions);
                pendingActions.Clear();
            }
            // Entries run in the order they were queued; JS evaluations only start here and their
            // results arrive later.
            foreach (var act in actions) {
                // Plain actions have no script result, so their callback, when present, receives
                // null.
                if (act.Action != null) {
                    act.Action.Invoke();
                    // callback
                    if (act.SuccessCallback != null) act.SuccessCallback(null);
                } else if (act.SuccessCallback != null) {
                    ExecJsWithResult(act.JsString, act.SuccessCallback);
                } else {
                    ExecJsWithoutResult(act.JsString);
                }
            }
        }

        // refer to: http://cefsharp.github.io/api/67.0.0/html/M_CefSharp_IFrame_ExecuteJavaScriptAsync.htm
        void ExecJsWithoutResult(string jsString) {
            Console.WriteLine("eval js: {0}", jsString);
            browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync(jsString);
        }

        // refer to: http://cefsharp.github.io/api/67.0.0/html/M_CefSharp_IFrame_EvaluateScriptAsync.htm
        void ExecJsWithResult(string jsString, Action<object> successCallback) {
            Console.WriteLine("eval js: {0}", jsString);
            // Continuation is posted to the caller's synchronization context so callbacks can
            // touch UI controls; a thread without one uses the current task scheduler instead.
            browser.GetBrowser().MainFrame.EvaluateScriptAsync(jsString).ContinueWith(t => {
                if (!t.IsFaulted) {
                    var response = t.Result;
                    // The callback receives either the script's value or, when the evaluation
                    // reports failure, its message string; a faulted task invokes no callback.
                    successCallback?.Invoke(response.Success ? response.Result : response.Message);
                }
            }, System.Threading.SynchronizationContext.Current != null
                ? System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext()
                : System.Threading.Tasks.TaskScheduler.Current);
        }
    }
}
