/*
 * Exposes one min/max/step range of a parameter as editable text for binding. Each setter parses
 * its text through the range model's GetValueFromString and stores NaN when that throws. Each
 * getter shows NaN as an empty string. Because the three range checks depend on each other, every
 * edit re-raises all three validity flags and tips. It then reassigns the owning parameter view
 * model's DefaultValue, so the default value is checked again against the edited range.
 */
using quant.Models;
using System.Linq;

namespace quant.ViewModels.Indicator
{
    class IndicatorParamRangeViewModel : ViewModelBase
    {
        private IndicatorParamRange indicatorParamRange;
        /// <summary>
        /// Back-reference to the parameter that owns this range. NotifyAll dereferences it on every
        /// edit, so it must not be null.
        /// </summary>
        private IndicatorParamViewModel indicatorParamViewModel;

        public IndicatorParamRangeViewModel(IndicatorParamRange ipr, IndicatorParamViewModel ipvm)
        {
            indicatorParamRange = ipr;
            indicatorParamViewModel = ipvm ; 
        }

        public string Min
        {
            get
            {
                // NaN means unset. For example, a Min of NaN shows as empty text, and 5 shows as
                // "5" through ToString.
                if (!double.IsNaN(indicatorParamRange.Min))
                {
                    return indicatorParamRange.Min.ToString();
                }
                return "";
            }
            set {
                try
                {
                    // The Min notification is raised only when parsing succeeds. On a throw, the
                    // stored value becomes NaN and only NotifyAll runs in finally.
                    indicatorParamRange.Min = indicatorParamRange.GetValueFromString(value);
                    NotifyPropertyChanged("Min");
                }
                catch
                {
                    indicatorParamRange.Min = double.NaN;
                }
                finally
                {
                    NotifyAll();
                }
            }
        }
        public bool IsMinInvalid
        {
            get
            {
                // Read from the range model on each get. NotifyAll re-raises it after any of Min,
                // Max or Step changes, not only after Min.
                return !indicatorParamRange.IsMinValid;
            }
        }
        public string MinTip
        {
            get
            {
                return indicatorParamRange.MinInvalidMessage;
            }
        }

        public string Max
        {
            get
            {
                if (!double.IsNaN(indicatorParamRange.Max))
                {
                    return indicatorParamRange.Max.ToString();
                }
                return "";
            }
            set
            {
                try
                {
                    // Same flow as Min: parse, notify on success, NaN on a throw, then NotifyAll.
                    indicatorParamRange.Max = indicatorParamRange.GetValueFromString(value);
                    NotifyPropertyChanged("Max");
                }
                catch
                {
                    indicatorParamRange.Max = double.NaN;
                }
                finally
                {
                    NotifyAll();
                }
            }
        }
        public bool IsMaxInvalid
        {
            get
            {
                return !indicatorParamRange.IsMaxValid;
            }
        }
        public string MaxTip
        {
            get
            {
                return indicatorParamRange.MaxInvalidMessage;
            }
        }

        public string Step
        {
            get
            {
                if (!double.IsNaN(indicatorParamRange.Step))
                {
                    return indicatorParamRange.Step.ToString();
                }
                return "";
            }
            set
            {
                try
                {
                    // Same flow as Min and Max, so a bad step also refreshes the Min and Max
                    // flags.
                    indicatorParamRange.Step = indicatorParamRange.GetValueFromString(value);
                    NotifyPropertyChanged("Step");
                }
                catch
                {
                    indicatorParamRange.Step = double.NaN;
                }
                finally
                {
                    NotifyAll();
                }
            }
        }
        public bool IsStepInvalid
        {
            get
            {
                return !indicatorParamRange.IsStepValid;
            }
        }
        public string StepTip
        {
            get
            {
                return indicatorParamRange.StepInvalidMessage;
            }
        }

        /// <summary>
        /// 通知所有 因为验证是互有关联的，而不是独自单项关联
        /// </summary>
        private void NotifyAll()
        {
            // _min _max _step 之间相互关联验证 
            NotifyPropertyChanged("IsMinInvalid");
            NotifyPropertyChanged("MinTip");

            NotifyPropertyChanged("IsMaxInvalid");
            NotifyPropertyChanged("MaxTip");

            NotifyPropertyChanged("IsStepInvalid");
            NotifyPropertyChanged("StepTip");

            // _min _max _step 之间相互关联，而 defaultValue和type 和 取值范围 相关，
            // 因此通知默认值验证结果，即便未设置默认值也要检查是否在取值范围内
            indicatorParamViewModel.DefaultValue = indicatorParamViewModel.DefaultValue;
        }
    }
}
