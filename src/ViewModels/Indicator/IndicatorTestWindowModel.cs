/*
 * Supports a window that runs an indicator against one stock test case and draws the result in a
 * web chart. IndicatorTestCaseItemViewModel exposes a test case's fields as strings for editing.
 * In IndicatorTestWindowModel, a test collects the parameter values and submits the indicator with
 * the current case. It then polls for the result every 500 ms on a timer. The first response stops
 * the timer, reports through PromptViewModel and calls the page's setChart with the trigger times
 * as markers. The web view is hidden while the prompt is visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Timers;
using Newtonsoft.Json;

using quant.Models;
using quant.ViewModels.common;
using quant.ViewModels.Indicator.common;
using quant.Utils;

namespace quant.ViewModels.Indicator
{
    /// <summary>
    /// Wraps one IndicatorTestCase for list editing, converting its index, symbol and year to and
    /// from strings.
    /// </summary>
    class IndicatorTestCaseItemViewModel : ViewModelBase {
        private int index;
        public string Index
        {
            get
            {
                return index.ToString();
            }
            set
            {
                // A value that is not an integer leaves index at 0, because TryParse writes 0 on
                // failure, and no notification is raised.
                if (int.TryParse(value, out index)) {
                    NotifyPropertyChanged("Index");
                }
            }
        }

        private IndicatorTestCase testCase;
        public IndicatorTestCase TestCase
        {
            get { return testCase; }
            set {
                testCase = value;
                // Stockname, Symbol and Year all read through testCase, so replacing it must
                // refresh all three in the view.
                NotifyPropertyChanged("TestCase");
                NotifyPropertyChanged("Stockname");
                NotifyPropertyChanged("Symbol");
                NotifyPropertyChanged("Year");
            }
        }

        public string Stockname {
            get { return testCase.Stockname; }
            set {
                testCase.Stockname = value;
                NotifyPropertyChanged("Stockname");
            }
        }

        public string Symbol
        {
            get {
                // Drops the two-character market prefix, so "SH000001" shows as "000001". A symbol
                // shorter than two characters makes Substring throw.
                return testCase.Symbol.Substring(2);
            }
            set
            {
                // The setter restores the two-character prefix the getter removed.
                testCase.Symbol = testCase.Symbol.Substring(0, 2) + value;
                NotifyPropertyChanged("Symbol");
            }
        }

        public string Year
        {
            get
            {
                return testCase.Year.ToString();
            }
            set
            {
                // Year must be a field of IndicatorTestCase, since out cannot take a property. As
                // with Index, non-numeric text sets it to 0 without notifying.
                if (int.TryParse(value, out testCase.Year))
                {
                    NotifyPropertyChanged("Year");
                }
            }
        }

        public IndicatorTestCaseItemViewModel(int index, IndicatorTestCase itc)
        {
            // Every property above dereferences testCase, so a null case is rejected here rather
            // than failing later on first binding.
            if (itc == null) {
                throw new Exception("IndicatorTestCaseItemViewModel(IndicatorTestCase itc) itc不能为null！");
            }

            this.index = index;
            this.testCase = itc;
        }
    }

    class IndicatorTestWindowModel : ViewModelBase
    {
        /// <summary>
        /// Polling timer for test results; it is created and cleared only through startTimer and
        /// stopTimer.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// -1 means no test has finished yet, and it is shown as "--".
        /// </summary>
        private int triggerTimes = -1;

        public WebViewHelper WebViewController;

        private IndicatorData indicator;

        private bool isWebViewVisible = true;
        public bool IsWebViewVisible
        {
            get
            {
                return isWebViewVisible;
            }
            set
            {
                isWebViewVisible = value;
                NotifyPropertyChanged("IsWebViewVisible");
            }
        }

        public string Title
        {
            get
            {
                return "个股测试";
            }
        }

        public string TriggerTimes
        {
            get {
                if (triggerTimes != -1)
                {
                    return triggerTimes.ToString();
                }
                else
                {
                    return "--";
                }
            }
            set {
                // Expects integer text, as test() passes a count; any other text makes int.Parse
                // throw.
                triggerTimes = int.Parse(value);
                NotifyPropertyChanged("TriggerTimes");
            }
        }

        private PromptViewModel promptViewModel;
        public PromptViewModel PromptViewModel
        {
            get
            {
                return promptViewModel;
            }
        }

        private IndicatorTestCaseViewModel testCaseVM;
        public IndicatorTestCaseViewModel TestCaseVM
        {
            get
            {
                return testCaseVM;
            }
            set
            {
                testCaseVM = value;
                NotifyPropertyChanged("TestCaseVM");
            }
        }

        private List<IndicatorParamViewModel> indicatorParams;
        public List<IndicatorParamViewModel> IndicatorParams
        {
            get
            {
                return indicatorParams;
            }
            set
            {
                indicatorParams = value;
                NotifyPropertyChanged("IndicatorParams");
                NotifyPropertyChanged("IsIndicatorParamsVisible");
            }
        }

        public bool HasParams {
            get { return indicatorParams != null && indicatorParams.Count > 0; }
            // Only raises the change notification. The assigned value is ignored, and the getter
            // always reflects indicatorParams.
            set { NotifyPropertyChanged("HasParams"); }
        }

        public ICommand TestCmd
        {
            get
            {
                return new RelayCommand(() => {
                    test();
                });
            }
        }

        public ICommand RandomTestCmd
        {
            get
            {
                return new RelayCommand(() => {
                    // Swaps in a random case before testing, so the inputs and chart show the case
                    // that was actually tested.
                    TestCaseVM = new IndicatorTestCaseViewModel(IndicatorTestCaseViewModel.GetRandomTestCase());
                    test();
                });
            }
        }

        private void test()
        {
            // Loading uses Int32.MaxValue ms, so this toast stays until the success, fail or alert
            // prompt below replaces it.
            promptViewModel.ShowLoading("测试提交中");
            
            List<double> values = new List<double>();
            if (indicatorParams != null && indicatorParams.Count > 0)
            {
                foreach (IndicatorParamViewModel param in indicatorParams)
                {
                    // A blank test value is first filled with the parameter's default, so every
                    // parameter contributes one value, in list order.
                    if (string.IsNullOrEmpty(param.TestValue))
                    {
                        param.TestValue = param.DefaultValue;
                    }
                    values.Add(param.TestValueDouble);
                }
            }

            IndicatorModel.SubmitIndicatorTestWithTestCase(
                indicator,
                testCaseVM.TestCase,
                values,
                (testId) => {
                    Console.WriteLine("success: test_id: {0}", testId);
                    // Repeats every 500 ms until a result or error callback stops the timer.
                    startTimer(500, () => {
                        IndicatorModel.GetTestResultByTestID(
                            testId,
                            (data) => {
                                // stopTimer returns false once the timer is already gone. So when
                                // several poll responses come back, only the first handles the
                                // result and the later ones return here.
                                if (!stopTimer()) return;
                                promptViewModel.ShowSuccess("测试完成");
                                
                                List<string> tmpList = new List<string>();
                                foreach (string iso in data) {
                                    // Each ISO time string becomes Unix time text used as a chart
                                    // marker time.
                                    tmpList.Add(DateTimeHelper.ConvertISOStringToUnixTime(iso).ToString());
                                }
                                TriggerTimes = tmpList.Count.ToString();

                                if (tmpList.Count > 0)
                                {
                                    // Labels every time 'B' except the last, which gets 'S'. For
                                    // ["100","200"] the string is
                                    // [{time:100,label:'B'},{time:200,label:'S'}], and a single
                                    // time gives [{time:100,label:'S'}].
                                    string markers = "[{time:" + String.Join(",label:'B'},{time:", tmpList) + ",label:'S'}]";

                                    WebViewController.EvalJSWithoutResult(
                                        "setChart(\"" + testCaseVM.TestCase.Symbol + "\"," + testCaseVM.TestCase.StartTime + "," + testCaseVM.TestCase.EndTime + "," + markers + ")"
                                    );
                                }
                                else
                                {
                                    // With no trigger times, the chart is drawn without a markers
                                    // argument.
                                    WebViewController.EvalJSWithoutResult(
                                        "setChart(\"" + testCaseVM.TestCase.Symbol + "\"," + testCaseVM.TestCase.StartTime + "," + testCaseVM.TestCase.EndTime + ")"
                                    );
                                }
                            },
                            (error) => {
                                // An error response also ends polling, and only the first such
                                // response shows the alert.
                                if (!stopTimer()) return;
                                promptViewModel.ShowAlert("计算出错", error, new List<string>() { "知道了" });
                            }
                        );
                    });
                },
                (errorMessage) => {
                    // A submission failure replaces the loading toast; no timer has been started
                    // on this path.
                    promptViewModel.ShowFail(errorMessage);
                }
            );
        }

        public IndicatorTestWindowModel(IndicatorData indicator)
        {
            init(indicator, null);
        }

        public IndicatorTestWindowModel(IndicatorData indicator, IndicatorTestCase itc)
        {
            init(indicator, itc);
        }

        private void init(IndicatorData indicator, IndicatorTestCase itc)
        {
            this.indicator = indicator;
            indicatorParams = new List<IndicatorParamViewModel>();
            // Creates one parameter view model per indicator parameter, in the indicator's order,
            // which fixes the order of the values test() sends.
            foreach (IndicatorParam param in indicator.Params)
            {
                indicatorParams.Add(new IndicatorParamViewModel(param));
            }

            // With no case given, tests default to SH000001 over the current year.
            testCaseVM = new IndicatorTestCaseViewModel(itc == null ? new IndicatorTestCase("SH000001", "上证综指", DateTime.Now.Year): itc);

            promptViewModel = new PromptViewModel();
            promptViewModel.OnVisibilityChange += (isVisible) =>
            {
                // Hides the web view whenever the prompt is visible and shows it again when the
                // prompt closes.
                IsWebViewVisible = !isVisible;
            };
        }

        private void startTimer(int ms, Action act)
        {
            // Stopping first ensures that only one polling timer runs at a time.
            stopTimer();
            timer = new Timer(ms);
            timer.Elapsed += (sender, e) =>
            {
                act();
            };
            // AutoReset keeps the action repeating at each interval until stopTimer is called.
            timer.AutoReset = true;
            timer.Enabled = true;
        }

        private bool stopTimer()
        {
            // Exchange swaps the field to null atomically, so only one caller gets the timer back
            // and returns true. Elapsed handlers run on thread-pool threads, so callers can race
            // here.
            Timer t = System.Threading.Interlocked.Exchange(ref timer, null);
            if (t == null)
            {
                return false;
            }
            t.Stop();
            t.Dispose();
            return true;
        }

    }
}
