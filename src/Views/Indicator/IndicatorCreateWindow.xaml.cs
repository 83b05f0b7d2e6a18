/*
 * Code-behind for the indicator-editing window: once the window loads it finds named layout parts,
 * takes its view model from DataContext and keeps the two in step. View-model changes collapse or
 * restore the test-case row and insert parameter placeholders into the pattern text box. Size
 * changes and clicks in the three-tab symbol strip feed back into the view model and slide an
 * underline between tabs. An embedded Chromium browser is hosted through WindowsFormsHost and
 * handed to the view model via a helper. A static class handler stops empty bound tooltips from
 * opening on any FrameworkElement.
 */
using quant.ViewModels.Indicator;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using CefSharp.WinForms;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using quant.Utils;
using log4net;
using CefSharp;

namespace quant.Views.Indicator
{
    /// <summary>
    /// IndicatorCreateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IndicatorCreateWindow : Window
    {
        private Grid editMainView;
        private Grid testCaseHeader;
        private Grid testCaseMainView;
        private Grid testCaseChooseSymbolView;
        private Rectangle testCaseSymbolLineView;
        private Border formulaView;
        /// <summary>
        /// The inner TextBox named textSource from IndicatorPatternView's template; its caret
        /// position decides where parameters are inserted.
        /// </summary>
        private TextBox indicatorPatternView;
        private IndicatorCreateWindowModel vm;
        /// <summary>
        /// Row height saved just before the test-case row is collapsed to 28, used to restore it.
        /// </summary>
        private double lastTestCaseMainViewHeight;
        /// <summary>
        /// Tab index (0 to 2) where the underline rests; reapplied whenever the symbol strip is
        /// resized.
        /// </summary>
        private int currentTestCaseSymbolLineViewIndex;
        private ChromiumWebBrowser webView;

        static IndicatorCreateWindow()
        {
            // Registered in the static constructor, so it is added once per process and covers
            // every FrameworkElement, not only this window's elements.
            EventManager.RegisterClassHandler(typeof(FrameworkElement), FrameworkElement.ToolTipOpeningEvent, new ToolTipEventHandler(ToolTipHandler));
        }
        /// <summary>
        /// Cancels a TextBlock tooltip when the property its Text is bound to, read by reflection
        /// from the element's DataContext, is null or an empty string; marking ToolTipOpening
        /// handled keeps the tooltip from showing.
        /// </summary>
        private static void ToolTipHandler(object sender, ToolTipEventArgs e)
        {
            FrameworkElement element = e.Source as FrameworkElement;
            if (element != null)
            {
                if (element.ToolTip != null && element.ToolTip is TextBlock)
                {
                    // Any exception here, such as no Text binding, a null DataContext or a
                    // non-string value, is ignored and leaves the event unhandled, so the tooltip
                    // opens as usual.
                    try
                    {
                        object dataContext = element.DataContext;
                        string boundPropertyName = BindingOperations.GetBindingExpression(element.ToolTip as TextBlock, TextBlock.TextProperty).ParentBinding.Path.Path;
                        object boundValue = dataContext.GetType().GetProperty(boundPropertyName).GetValue(dataContext, null);
                        if (boundValue == null)
                        {
                            e.Handled = true;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty((string)boundValue))
                            {
                                e.Handled = true;
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        public IndicatorCreateWindow()
        {

            InitializeComponent();
            // Setup waits for Loaded because named parts and the DataContext are read there;
            // Closed then disposes the view model obtained in that step.
            Loaded += IndicatorCreateWindow_Loaded;
            Closed += IndicatorCreateWindow_Closed;
        }

        private void IndicatorCreateWindow_Closed(object sender, EventArgs e)
        {
            vm.Dispose();
        }

        private void IndicatorCreateWindow_Loaded(object sender, RoutedEventArgs e)
        {
            editMainView = (Grid)FindName("EditMainView");
            testCaseHeader = (Grid)FindName("TestCaseHeader");
            testCaseMainView = (Grid)FindName("TestCaseMainView");
            testCaseChooseSymbolView = (Grid)FindName("TestCaseChooseSymbolView");
            testCaseSymbolLineView = (Rectangle)FindName("TestCaseSymbolLineView");
            formulaView = (Border)FindName("FormulaView");
            // The editable surface lives inside IndicatorPatternView's control template, so it has
            // to be fetched through Template.FindName rather than by name on the window.
            indicatorPatternView = (TextBox)((TextBox)FindName("IndicatorPatternView")).Template.FindName("textSource", (TextBox)FindName("IndicatorPatternView"));

            // DataContext must already be an IndicatorCreateWindowModel; the window gives it a
            // back reference and listens for its property changes.
            vm = (IndicatorCreateWindowModel)DataContext;
            vm.ThisWindow = this;
            vm.PropertyChanged += Vm_PropertyChanged;
            Closing += vm.OnWindowClosing;
            testCaseMainView.SizeChanged += TestCaseMainView_SizeChanged;
            testCaseChooseSymbolView.SizeChanged += TestCaseChooseSymbolView_SizeChanged;
            TestCaseChooseSymbolView.PreviewMouseDown += TestCaseChooseSymbolView_PreviewMouseDown;
            // Runs last because it assigns vm.WebViewController, so vm must already be set.
            initWebView();
        }
        /// <summary>
        /// Opens the drop-down as text is typed, but only when there are items to show; ignored
        /// until the window has loaded.
        /// </summary>
        private void ComboBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            ComboBox comboBox = (ComboBox)sender;
            if (comboBox != null)
            {
                if (comboBox.IsDropDownOpen == false && comboBox.Items != null && comboBox.Items.Count > 0)
                {
                    comboBox.IsDropDownOpen = true;
                }
            }
        }
        /// <summary>
        /// Splits the strip into three equal tabs by x position. Example: width 300, a click at x
        /// 250 gives 250*3/300 = 2.5, rounded down to tab 2; a click at x 300 gives 3 and is
        /// clamped to 2. The previous tab is recovered the same way from the underline's current
        /// Canvas.Left.
        /// </summary>
        private void TestCaseChooseSymbolView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Point point = e.GetPosition(testCaseChooseSymbolView);
            double width = testCaseChooseSymbolView.ActualWidth;
            double height = testCaseChooseSymbolView.ActualHeight;
            // Positions outside the strip's own bounds change nothing.
            if (point.Y < 0 || point.Y > height || point.X < 0 || point.X > width)
            {
                return;
            }
            int currentIndex = round(point.X * 3 / width);
            int lastIndex = round(Canvas.GetLeft(testCaseSymbolLineView) * 3 / width);
            currentIndex = currentIndex < 3 ? currentIndex : 2;
            // Only a change of tab updates both view-model indexes and slides the underline to
            // index*width/3 over 200 ms.
            if (currentIndex != lastIndex)
            {
                currentTestCaseSymbolLineViewIndex = currentIndex;
                vm.CurrentTestCaseIndex = currentIndex;
                var animation = new DoubleAnimation
                {
                    From = Canvas.GetLeft(testCaseSymbolLineView),
                    To = currentIndex * width / 3,
                    Duration = new Duration(TimeSpan.FromMilliseconds(200))
                };
                testCaseSymbolLineView.BeginAnimation(Canvas.LeftProperty, animation);
                vm.ActiveTestCaseIndex = currentIndex;
            }
            // Left unhandled so the press still reaches the controls inside the strip.
            e.Handled = false;
        }

        /// <summary>
        /// Moves the underline to match the new width. A zero-length animation snaps it into place
        /// and replaces any running animation on Canvas.Left, which would otherwise keep holding
        /// the old value.
        /// </summary>
        private void TestCaseChooseSymbolView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = testCaseChooseSymbolView.ActualWidth;
            var animation = new DoubleAnimation
            {
                From = Canvas.GetLeft(testCaseSymbolLineView),
                To = currentTestCaseSymbolLineViewIndex * width / 3,
                Duration = new Duration(TimeSpan.FromMilliseconds(0))
            };
            testCaseSymbolLineView.BeginAnimation(Canvas.LeftProperty, animation);
        }

        /// <summary>
        /// Treats a test-case area 28 units tall or less as collapsed and mirrors that into
        /// vm.IsTestCaseVisible. The current value is checked first, so the flag is only set when
        /// it actually changes.
        /// </summary>
        private void TestCaseMainView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Height <= 28 && vm.IsTestCaseVisible)
            {
                vm.IsTestCaseVisible = false;
            }
            else if (e.NewSize.Height > 28 && !vm.IsTestCaseVisible)
            {
                vm.IsTestCaseVisible = true;
            }

        }

        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Row 2 of EditMainView holds the test-case area and 28 is its collapsed height.
            // Hiding saves the current height and shrinks the row to 28. Showing restores the
            // saved height only while the row is still collapsed, so a row that is already taller
            // is left alone.
            if (e.PropertyName.Equals("IsTestCaseVisible"))
            {
                if ((bool)vm.GetType().GetProperty("IsTestCaseVisible").GetValue(vm, null))
                {
                    if (editMainView.RowDefinitions[2].Height.Value <= 28)
                    {
                        editMainView.RowDefinitions[2].Height = new GridLength(lastTestCaseMainViewHeight);
                    }
                }
                else if (editMainView.RowDefinitions[2].Height.Value > 28)
                {
                    lastTestCaseMainViewHeight = testCaseMainView.ActualHeight;
                    editMainView.RowDefinitions[2].Height = new GridLength(28);
                }
            }
            else if (e.PropertyName.Equals("SelectedParamForPattern"))
            {
                // With the pattern box focused, [param] is inserted at the caret and the caret is
                // moved past it. Example: text a+b, caret 2, param N gives a+[N]b with the caret
                // at 2+2+1 = 5. Otherwise the placeholder is appended to the end.
                if (indicatorPatternView.IsKeyboardFocusWithin)
                {
                    int index = indicatorPatternView.SelectionStart;
                    string text = indicatorPatternView.Text;
                    vm.IndicatorPattern = text.Substring(0, indicatorPatternView.SelectionStart) + "[" + vm.SelectedParamForPattern + "]" + text.Substring(indicatorPatternView.SelectionStart);
                    indicatorPatternView.SelectionStart = index + 2 + vm.SelectedParamForPattern.Length;
                }
                else
                {
                    vm.IndicatorPattern += "[" + vm.SelectedParamForPattern + "]";
                }
            }
        }

        /// <summary>
        /// A left-button press that reaches this handler starts dragging the whole window.
        /// </summary>
        private void IndicatorCreateWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }
        /// <summary>
        /// Truncates toward zero, but a fractional part above 0.98 rounds up: 2.99 gives 3 and 2.5
        /// gives 2. This way a value such as 1.9999, produced by converting index*width/3 back to
        /// an index, still yields 2.
        /// </summary>
        private int round(double d)
        {
            int i = (int)d;
            if (d - i > 0.98)
            {
                i++;
            }
            return i;
        }
        /// <summary>
        /// CEF is process-wide, so it is initialized only if that has not been done yet. The
        /// WinForms ChromiumWebBrowser is placed in a WindowsFormsHost and wrapped in WebViewHelper
        /// for the view model, and the host is then added to the WebViewContainer grid.
        /// </summary>
        private void initWebView()
        {
            System.Windows.Forms.Integration.WindowsFormsHost host = new System.Windows.Forms.Integration.WindowsFormsHost();
            if (!Cef.IsInitialized)
            {
                Cef.Initialize(new CefSettings());
            }

            webView = new ChromiumWebBrowser("http://chart.example/index.html");
            host.Child = webView;
            vm.WebViewController = new Utils.WebViewHelper(webView);
            Grid grid = (Grid)FindName("WebViewContainer");
            WebViewContainer.Children.Add(host);
        }
    }
}
