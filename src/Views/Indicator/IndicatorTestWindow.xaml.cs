/*
 * Test window that, once loaded, embeds a Chromium browser showing the chart page through a
 * WindowsFormsHost and gives the view model a WebViewHelper for it. It also opens a combo box's
 * drop-down as the user types into it.
 */
using CefSharp;
using CefSharp.WinForms;
using quant.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using WinForms = System.Windows.Forms;

namespace quant.Views.Indicator
{
    /// <summary>
    /// IndicatorTestWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IndicatorTestWindow : Window
    {
        public IndicatorTestWindow()
        {
            InitializeComponent();
            this.Loaded += IndicatorTestWindow_Loaded;
        }

        /// <summary>
        /// 窗口加载完成
        /// </summary>
        private void IndicatorTestWindow_Loaded(object sender, RoutedEventArgs e)
        {
            initWebView();
        }

        /// <summary>
        /// 初始化web视图
        /// </summary>
        private void initWebView()
        {
            WindowsFormsHost host = new WindowsFormsHost();
            // Cef can be initialized only once per process, so the check skips it when another
            // view has already done so.
            if (!Cef.IsInitialized) Cef.Initialize(new CefSharp.CefSettings());
            var webView = new ChromiumWebBrowser("http://chart.portal.example/index.html") { Dock = WinForms.DockStyle.Fill };
            host.Child = webView;

            // 视图加载完成后加入mainview
            ((ViewModels.Indicator.IndicatorTestWindowModel)this.DataContext).WebViewController = new WebViewHelper(webView);
            // The DataContext must already be an IndicatorTestWindowModel, or the cast above
            // throws before the host is added.
            WebViewContainer.Children.Add(host);
        }

        /// <summary>
        /// 输入框文字改变
        /// </summary>
        private void ComboBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Ignores text changes made before the window has loaded, such as initial text set
            // while the XAML is being built.
            if (!this.IsLoaded)
                return;
            ComboBox comboBox = (ComboBox)sender;
            // Opens the drop-down only when it is closed and has at least one item; an empty list
            // stays closed.
            if (!comboBox.IsDropDownOpen)
            {
                if (comboBox.Items != null && comboBox.Items.Count > 0)
                {
                    comboBox.IsDropDownOpen = true;
                }
            }
        }

    }


}
