/*
 * Starts the WPF application as a single instance. Main creates, initializes and runs the App only
 * when SingleInstance reports that this is the first instance, and calls Cleanup once Run returns.
 * Application_Startup hooks unhandled exceptions, logs machine details, shows the MainWindow kept
 * in the static app field, and then schedules analytics and an update check through TimerHelper.
 * App_Exit ends the analytics session and shuts down CefSharp. SignalExternalCommandLineArgs, the
 * ISingleInstanceApp hook, ignores its arguments and brings an existing window to the front.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using quant.Properties;
using log4net;
using Microsoft.VisualBasic.Devices;
using System.Runtime.InteropServices;
using quant.Models;
using quant.Utils;
using quant.Views;
using MvvmDialogs;
using quant.Utils.RemoteLogs;

namespace quant
{
    public partial class App : ISingleInstanceApp
    {
        [STAThread]
        public static void Main()
        {
            // When this returns false, Main falls through and the process ends without ever
            // creating an App.
            if (SingleInstance<App>.InitializeAsFirstInstance("AdvancedJumpList")) {
                var application = new App();

                // Init must run before Run because InitializeComponent loads the App resources
                // that FindResource reads when it sets the default Window style.
                application.Init();
                application.Run();

                // Allow single instance code to perform cleanup operations
                SingleInstance<App>.Cleanup();
            }
        }

        private static readonly ILog Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds the main window from Application_Startup onward and is null before that; the crash
        /// handler uses that null to choose between two kinds of dialog.
        /// </summary>
        public static Window app;

        public void Init()
        {
            InitializeComponent();

            // Inject Window style from the current Application to ensure app theme is applied to the window
            Window.StyleProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata {
                DefaultValue = FindResource(typeof(Window))
            });
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Log.Info("Application Startup");

            // This is subscribed before the remaining startup steps, so failures in them also
            // reach the crash handler.
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionOccured;

            Log.Info("Starting App");
            LogMachineDetails();
            User.RefreshUser();

            // The window is stored before Show so that the crash handler and
            // SignalExternalCommandLineArgs can find it.
            app = new MainWindow();
            app.Show();

            Exit += App_Exit;

            TimerHelper.SetTimeout(() =>
            {
                // Init supplies the event options and host, so it has to precede
                // SendSessionStartEvent.
                LogService.Init(new EventOptions("com.example.quant", Utils.ResourceManager.Hosts.GetAddress("http://api.analytics.example/v1")));
                LogService.SendSessionStartEvent();
            }, 1);

            //软件自动更新
            TimerHelper.SetTimeout(() =>
            {
                // Failures of the check go to the empty error callback, so the user sees no prompt
                // in that case.
                AppUpdater.CheckUpdate()
                .Then((needUpdate) =>
                {
                    if (needUpdate)
                    {
                        // Only an OK answer starts the update; Cancel leaves the running app
                        // unchanged.
                        if (MessageBox.Show("发现新版本，是否现在下载更新？", "量化大师更新", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            AppUpdater.GoUpdate();
                        }
                    }
                }, error =>
                {
                });
            }, 2000);
        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
            LogService.SendSessionEndEvent();
            AppExitHelper.AppExit();
            // Cef.Shutdown is called only when Cef was initialized during this session.
            if (CefSharp.Cef.IsInitialized) {
                CefSharp.Cef.Shutdown();
            }
            Log.Info("Closing App");
        }

        #region Error Handling/Logs

        private static void UnhandledExceptionOccured(object sender, UnhandledExceptionEventArgs args)
        {
            // The path only appears as text in the message shown to the user; nothing is written
            // to it here.
            var logPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\quant\\log.txt";
            var message = @"非常抱歉，由于出现了未知的错误，应用不得不关闭。错误报告存放在" + logPath + Environment.NewLine + "如果错误持续发生，请添加客服微信support_helper获得更多帮助。";
            // Once the main window exists, the message box goes through MvvmDialogs with the
            // window's DataContext as owner, and the cast requires that DataContext to implement
            // INotifyPropertyChanged; before that a plain MessageBox is used.
            if (app != null) {
                new DialogService().ShowMessageBox(
                    (INotifyPropertyChanged)app.DataContext,
                    message,
                    @"未知错误", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
            } else {
                MessageBox.Show(message, @"未知错误", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
            }

            // Reporting runs after the message box call returns, so the analytics events and the
            // fatal log entry follow the user's dismissal.
            Exception ex = (Exception)args.ExceptionObject;
            LogService.SendExceptionEvent(ex);
            LogService.SendSessionEndEvent();
            Log.Fatal("Application has crashed", ex);
        }

        private void LogMachineDetails()
        {
            // ComputerInfo supplies the OS name and version, total physical memory in bytes, and
            // the installed UI culture.
            var ci = new Microsoft.VisualBasic.Devices.ComputerInfo();
            var specs = "OS: " + ci.OSPlatform + " v" + ci.OSVersion + Environment.NewLine +
                ci.OSFullName + Environment.NewLine +
                "RAM: " + ci.TotalPhysicalMemory +
                Environment.NewLine + "Language: " + ci.InstalledUICulture.EnglishName;
            Log.Info(specs);
        }
        #endregion

        #region Single Instance Logic

        /// <summary>
        /// The arguments are never read, and every path returns true.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // Bring existing window to front.
            if (this.Windows != null && this.Windows.Count > 0) {
                // find current active window
                Window activeWindow = null;

                // A loaded main window wins. Otherwise the windows are scanned from last to first,
                // and the first one with a non-empty title is taken; with three windows where the
                // last has no title, the second is chosen.
                if (app != null && app.IsLoaded) {
                    activeWindow = app;
                } else {
                    for (int i = this.Windows.Count - 1; i >= 0; i--) {
                        var window = this.Windows[i];
                        if (window != null && !string.IsNullOrEmpty(window.Title)) {
                            activeWindow = window;
                            break;
                        }
                    }
                }

                // If no window qualifies, nothing is activated, but true is still returned.
                if (activeWindow != null) {
                    // restore the window if minimized
                    if (activeWindow.WindowState == WindowState.Minimized) {
                        activeWindow.WindowState = WindowState.Normal;
                    }

                    // bring the window to the front
                    activeWindow.Activate();
                }
            }

            return true;
        }
        #endregion
    }
}
