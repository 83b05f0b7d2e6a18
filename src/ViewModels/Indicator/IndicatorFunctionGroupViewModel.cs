/*
 * Wraps one function group model for binding. The constructor copies the group's enabled child
 * functions into an observable list of function view models. Category, CategoryName and Sort read
 * straight through to the wrapped group.
 */
using quant.Models;
using System.Collections.ObjectModel;

namespace quant.ViewModels.Indicator
{
    /// <summary>
    /// IndicatorFunctionGroup对应的ViewModel，包装了对应类型
    /// </summary>
    class IndicatorFunctionGroupViewModel : ViewModelBase
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used; Category, CategoryName and Sort
        /// would then throw on read, and FunctionGroup and Functions return null.
        /// </summary>
        private IndicatorFunctionGroup group;
        private ObservableCollection<IndicatorFunctionViewModel> functions;

        public string Category { get { return group.Category; } }
        public string CategoryName {  get { return group.CategoryName; } }
        public int Sort {  get { return group.Sort; } }

        public IndicatorFunctionGroup FunctionGroup
        {
            get
            {
                return group;
            }
        }
        public ObservableCollection<IndicatorFunctionViewModel> Functions
        {
            get
            {
                return functions;
            }
            set
            {
                functions = value;
                NotifyPropertyChanged("Functions");
            }
        }

        /// <summary>
        /// 用于创建默认的IndicatorFunctionGroup实例
        /// </summary>
        public IndicatorFunctionGroupViewModel()
        {
        }

        public IndicatorFunctionGroupViewModel(IndicatorFunctionGroup group)
        {
            this.group = group;
            // 将允许使用的函数基本信息提取出来作为ViewModel显示在侧边的列表中
            functions = new ObservableCollection<IndicatorFunctionViewModel>();
            // Disabled functions are skipped, so Functions can hold fewer items than
            // childFunctions and is empty when none are enabled. Filtering happens only here, when
            // the view model is built.
            foreach (IndicatorFunction f in group.childFunctions)
            {
                if (f.IsEnabled)
                {
                    functions.Add(new IndicatorFunctionViewModel(f));
                }
            }
        }
    }
}
