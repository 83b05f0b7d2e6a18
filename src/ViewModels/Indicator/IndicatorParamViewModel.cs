/*
 * Wraps one indicator parameter for an edit form: name, description, type, default value, an
 * ad-hoc test value, and a child list of range view models built from the parameter's RangeList.
 * Text inputs are parsed with the parameter model's GetDefaultVlaueFromString, and NaN stands for
 * unset or unparsable. Changing Type replaces the model's ranges and default with that type's
 * defaults and rebuilds the child list. Each child range calls back into DefaultValue, so range
 * edits check the default again. TestValue is held only here and is checked against the ranges
 * that have both bounds set.
 */
using quant.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace quant.ViewModels.Indicator
{
    class IndicatorParamViewModel : ViewModelBase
    {
        private IndicatorParam indicatorParam;
        private ObservableCollection<IndicatorParamRangeViewModel> indicatorParamRangList;

        public IndicatorParamViewModel(IndicatorParam indicatorParam)
        {
            this.indicatorParam = indicatorParam;
            // Assigning through the property raises IndicatorParamRangList. The loop then fills
            // that same collection, whose own collection events update the view.
            IndicatorParamRangList = new ObservableCollection<IndicatorParamRangeViewModel>();
            foreach (IndicatorParamRange ipr in indicatorParam.RangeList)
            {
                // Each child gets this instance so that its edits can run the DefaultValue check
                // again.
                indicatorParamRangList.Add(new IndicatorParamRangeViewModel(ipr,this));
            }
        }

        /// <summary>
        /// 获取取值范围字符串列表
        /// </summary>
        /// <returns></returns>
        private List<string> GetRanges()
        {
            List<string> result = new List<string>();
            foreach (IndicatorParamRange ipr in indicatorParam.RangeList)
            {
                // Ranges missing either bound are left out. For example, ranges (1, 10) and (NaN,
                // 5) give only "[1, 10]".
                if (!double.IsNaN(ipr.Min) && !double.IsNaN(ipr.Max))
                {
                    result.Add("["+ipr.Min.ToString()+", "+ipr.Max.ToString()+"]");
                }
            }
            return result;
        }

        public string Name
        {
            get { return indicatorParam.Name; }
            set
            {
                indicatorParam.Name = value;
                NotifyPropertyChanged("Name");
                NotifyPropertyChanged("IsNameInvalid");
                NotifyPropertyChanged("NameTip");
            }
        }
        public bool IsNameInvalid
        {
            get
            {
                return !indicatorParam.IsNameValid;
            }
        }
        public string NameTip
        {
            get
            {
                return indicatorParam.NameInvalidMessage;
            }
        }

        public string Description
        {
            get { return indicatorParam.Description; }
            set
            {
                indicatorParam.Description = value;
                NotifyPropertyChanged("Description");
            }
        }

        public string DescriptionForShow
        {
            get
            {
                if (!string.IsNullOrEmpty(indicatorParam.Description))
                {
                    // Range strings are joined with "和", for example "[1, 10]和[20, 30]". With no
                    // complete range, nothing follows the colon. An empty description shows only
                    // the placeholder and no ranges.
                    return indicatorParam.Description + "，取值范围为: " + string.Join("和", GetRanges());
                }
                else
                {
                    return "暂无简介";
                }
            }
        }

        /// <summary>
        /// Constant values: the description is never flagged invalid and has no tip.
        /// </summary>
        public bool IsDescriptionInvalid
        {
            get { return false; }
        }
        public string DescriptionTip
        {
            get { return ""; }
        }

        public string DefaultValue
        {
            get
            {
                if (!double.IsNaN(indicatorParam.DefaultValue))
                {
                    return indicatorParam.DefaultValue.ToString();
                }
                return "";
            }
            set
            {
                try
                {
                    // On success this notification and the one in finally both run. On a throw,
                    // the stored default becomes NaN, and finally still raises the value, validity
                    // and tip.
                    indicatorParam.DefaultValue = indicatorParam.GetDefaultVlaueFromString(value);
                    //防止强制改变了输入值时，DefaultValue不发生变化
                    NotifyPropertyChanged("DefaultValue");
                }
                catch
                {
                    indicatorParam.DefaultValue = double.NaN;
                }
                finally
                {
                    NotifyPropertyChanged("DefaultValue");
                    NotifyPropertyChanged("IsDefaultValueInvalid");
                    NotifyPropertyChanged("DefaultValueTip");
                }
            }
        }
        public bool IsDefaultValueInvalid
        {
            get
            {
                return !indicatorParam.IsDefaultValueValid;
            }
        }
        public string DefaultValueTip
        {
            get
            {
                return indicatorParam.DefaultValueInvalidMessage;
            }
        }

        /// <summary>
        /// Kept only in this view model and never written to indicatorParam. NaN means no test
        /// value has been entered.
        /// </summary>
        private double testValue = double.NaN;
        public double TestValueDouble
        {
            get
            {
                return testValue;
            }
        }
        public string TestValue
        {
            get
            {
                if (!double.IsNaN(testValue))
                {
                    return testValue.ToString();
                }
                return "";
            }
            set
            {
                try
                {
                    // Parsed the same way as DefaultValue. A throw leaves NaN, which also clears
                    // the tip.
                    testValue = indicatorParam.GetDefaultVlaueFromString(value);

                }
                catch
                {
                    testValue = double.NaN;
                }
                finally
                {
                    NotifyPropertyChanged("TestValue");
                    NotifyPropertyChanged("TestValueTip");
                    NotifyPropertyChanged("IsTestValueInvalid");
                }
            }
        }
        public bool IsTestValueInvalid
        {
            get
            {
                return !string.IsNullOrEmpty(TestValueTip);
            }
        }
        public string TestValueTip
        {
            get
            {
                // With no value there is no tip, so IsTestValueInvalid is false for empty or
                // unparsable input.
                if (double.IsNaN(testValue))
                {
                    return null;
                }
                bool valid = false;
                List<string> rangeList = new List<string>();

                foreach (IndicatorParamRange ipr in indicatorParam.RangeList)
                {
                    if (!double.IsNaN(ipr.Min) && !double.IsNaN(ipr.Max))
                    {
                        // The value passes if it lies in any complete range, bounds included. For
                        // example, with [1, 10] and [20, 30], 15 fails and 20 passes. If no range
                        // has both bounds, valid stays false and the tip lists no range.
                        valid = valid||(testValue >= ipr.Min && testValue <= ipr.Max);
                        rangeList.Add("["+ipr.Min.ToString()+", "+ipr.Max.ToString()+"]");
                    }
                }

                if (!valid)
                {
                    return "\"" + Name + "\"的参数值不在设置的数值范围内，当前范围是" + string.Join("和", rangeList);
                }
                return null;
            }
        }

        public string Type
        {
            get { return IndicatorParam.GetTypeName(indicatorParam.Type); }
            set {
                if (value == null)
                {
                    return;
                }
                // Only a real type change resets anything; choosing the current type again keeps
                // the ranges and default as they are. A null name is ignored.
                if (indicatorParam.Type != IndicatorParam.GetTypeByName(value))
                {
                    indicatorParam.Type = IndicatorParam.GetTypeByName(value);

                    // 数据类型和取值范围相互绑定，因此数据类型改变后，取值范围也必须相应地改变
                    List<IndicatorParamRange> defaultRangeList = IndicatorParam.GetDefaultRangeList(indicatorParam.Type);
                    ObservableCollection<IndicatorParamRangeViewModel> ts = new ObservableCollection<IndicatorParamRangeViewModel>();
                    foreach (var iprm in defaultRangeList)
                    {
                        ts.Add(new IndicatorParamRangeViewModel(iprm, this));
                    }
                    // The model list and the view list are replaced together, so the new child
                    // view models wrap the same range objects the model now holds.
                    indicatorParam.RangeList = defaultRangeList;
                    // Set on the model directly, not through the setter, so only DefaultValue is
                    // raised here and not IsDefaultValueInvalid or DefaultValueTip.
                    indicatorParam.DefaultValue = IndicatorParam.GetDefaultValueByType(indicatorParam.Type);
                    IndicatorParamRangList = ts;
                    NotifyPropertyChanged("Type");
                    NotifyPropertyChanged("DefaultValue");
                }


            }
        }

        public List<string> TypeList
        {
            get
            {
                List<string> result = new List<string>();
                // Display names follow the order of GetTypeList. The Type setter maps a chosen
                // name back with GetTypeByName.
                foreach (int key in IndicatorParam.GetTypeList())
                {
                    result.Add(IndicatorParam.GetTypeName(key));
                }
                return result;
            }
        }
        public ObservableCollection<IndicatorParamRangeViewModel> IndicatorParamRangList
        {
            get { return indicatorParamRangList; }
            set
            {
                indicatorParamRangList = value;
                NotifyPropertyChanged("IndicatorParamRangList");
            }
        }

    }
}
