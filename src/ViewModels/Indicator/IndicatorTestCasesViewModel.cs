/*
 * Lists an indicator's saved test cases and its historical random cases as numbered item view
 * models. It opens a test window either for the whole indicator or for one chosen case. A null
 * indicator is replaced by a new IndicatorData before either list is built.
 */
using GalaSoft.MvvmLight.Command;
using quant.Controls;
using quant.Models;
using quant.ViewModels.common;
using quant.Views.Indicator;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace quant.ViewModels.Indicator
{
    class IndicatorTestCasesViewModel : ViewModelBase
    {
        private IndicatorData indicator;

        // 绑定用例
        private ObservableCollection<IndicatorTestCaseItemViewModel> testCaseList;
        public ObservableCollection<IndicatorTestCaseItemViewModel> TestCaseList { get { return testCaseList; } set { testCaseList = value; NotifyPropertyChanged("TestCaseList"); } }
        /// <summary>
        /// 绑定历史随机用法
        /// </summary>
        private ObservableCollection<IndicatorTestCaseItemViewModel> randomCaseList;
        public ObservableCollection<IndicatorTestCaseItemViewModel> RandomCaseList { get { return randomCaseList; } set { randomCaseList = value; NotifyPropertyChanged("RandomCaseList"); } }
        public bool IsRandomCasesVisible
        {
            // Computed from the collection at read time. No notification raises it, even when
            // RandomCaseList is replaced.
            get { return randomCaseList.Count > 0; }
        }

        public IndicatorTestCasesViewModel(IndicatorData indicator)
        {
            this.indicator = indicator == null ? new IndicatorData() : indicator;
            testCaseList = new ObservableCollection<IndicatorTestCaseItemViewModel>();
            randomCaseList = new ObservableCollection<IndicatorTestCaseItemViewModel>();
            for (int i = 0; i < this.indicator.TestCases.Count; i++)
            {
                // Numbering starts at 1, so the third case gets 3. The random cases below are
                // numbered separately.
                testCaseList.Add(new IndicatorTestCaseItemViewModel(i + 1, this.indicator.TestCases[i]));
            }

            for (int i = 0; i < this.indicator.RandomCases.Count; i++)
            {
                randomCaseList.Add(new IndicatorTestCaseItemViewModel(i + 1, this.indicator.RandomCases[i]));
            }
        }

        /// <summary>
        /// 仅打开针对指标测试的数据
        /// </summary>
        public ICommand OpenTestCmd
        {
            get
            {
                // Passes no case, so itc is null and the test window gets only the indicator.
                return new RelayCommand(() => { openTestWindow(); });
            }
        }
        /// <summary>
        /// 打开针对单项测试用例的窗口
        /// </summary>
        public ICommand OpenSpecificTestCmd
        {
            get
            {
                // The command parameter is the clicked item, and its TestCase goes to the window.
                return new RelayCommand<IndicatorTestCaseItemViewModel>(tvm => { openTestWindow(tvm.TestCase); });
            }
        }

        private void openTestWindow(IndicatorTestCase itc = null)
        {
            // Each call creates a new modeless window that shares this view model's indicator
            // object.
            IndicatorTestWindow win = new IndicatorTestWindow();
            IndicatorTestWindowModel itvm = new IndicatorTestWindowModel(indicator, itc);
            win.DataContext = itvm;
            win.Show();
        }
    }

}
