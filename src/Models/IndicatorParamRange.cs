/*
 * Holds one range constraint for an indicator parameter: either numeric bounds and a step, with
 * hard limits and a cap on the number of choices, or, for the string type, a list of choices. Each
 * numeric check returns a message that is null when it passes. InvalidMessage joins these
 * messages, and string ranges skip validation entirely. For strings the type constant here is 3,
 * not IndicatorParam's 4.
 */
using System.Collections.Generic;

namespace quant.Models
{
    class IndicatorParamRange
    {
        public const int TYPE_DECIMAL = 1;
        public const int TYPE_INTEGER = 2;
        public const int TYPE_STRING = 3;
        
        /// <summary>
        /// Type defaults to integer, and only the string type changes how validation behaves.
        /// </summary>
        public int Type = TYPE_INTEGER;
        public double Min = double.NaN;
        public double Max = double.NaN;
        public double Step = double.NaN;

        /// <summary>
        /// MinLimit and MaxLimit are hard bounds that Min and Max may not cross. They are checked
        /// only once both Min and Max are numbers.
        /// </summary>
        public double MinLimit = double.MinValue;       // 用于保存Newtonsoft.Json能够序列化的数值
        public double MaxLimit = double.MaxValue;       // 用于保存Newtonsoft.Json能够序列化的数值
        // 至多允许的取值可选项
        public int MaxPossibilities = 1000;

        /// <summary>
        /// Used only by string ranges; numeric ranges leave it null.
        /// </summary>
        public List<string> StringList;

        public static void EnsureType(int type)
        {
            if (type < TYPE_DECIMAL || type > TYPE_STRING)
            {
                throw new System.Exception("IndicatorParamRange type error, type " + type + " is not defined!");
            }
        }

        public static string GetTypeName(int type)
        {
            EnsureType(type);
            switch (type)
            {
                case TYPE_DECIMAL:
                    return "实数";
                case TYPE_INTEGER:
                    return "整数";
                case TYPE_STRING:
                    return "字符串";
            }
            return string.Empty;
        }

        // 通过验证的最小值或者错误信息原因
        public bool IsMinValid
        {
            get
            {
                return string.IsNullOrEmpty(MinInvalidMessage);
            }
        }
        public string MinInvalidMessage
        {
            get
            {
                // NaN is reported first. The order and limit checks wait until Max is a number
                // too, so a NaN Max hides a Min below MinLimit.
                if (double.IsNaN(Min))
                {
                    return "最小值需要是一个有效的数值";
                }
                else if (!double.IsNaN(Max))
                {
                    if(Min > Max)
                    {
                        return "最小值不能大于最大值";
                    }
                    if(Min < MinLimit)
                    {
                        return "默认值最小值不能小于" + MinLimit;
                    }
                }
                return null;
            }
        }

        // 通过验证的最大值或者错误信息原因
        public bool IsMaxValid
        {
            get
            {
                return string.IsNullOrEmpty(MaxInvalidMessage);
            }
        }
        public string MaxInvalidMessage
        {
            get
            {
                if (double.IsNaN(Max))
                {
                    return "最大值需要是一个有效的数值";
                }
                else if (!double.IsNaN(Min))
                {
                    if (Min > Max)
                    {
                        return "最大值不能小于最小值";
                    }
                    if(Max > MaxLimit)
                    {
                        return "当前最大值不能大于" + MaxLimit;
                    }
                }
                return null;
            }
        }

        // 通过验证的步长或者错误信息原因
        public bool IsStepValid
        {
            get
            {
                return string.IsNullOrEmpty(StepInvalidMessage);
            }
        }
        public string StepInvalidMessage
        {
            get
            {
                if (double.IsNaN(Step))
                {
                    return "步长需要是一个有效的数值";
                }
                else if (Step == 0)
                {
                    return "步长不能为0";
                }
                else if (!double.IsNaN(Min) && !double.IsNaN(Max))
                {
                    // (Max - Min) / Step counts the steps: 1 to 100 in steps of 1 gives 99 and
                    // passes, while 0.1 to 10 in steps of 0.001 gives 9900 and exceeds 1000. Min
                    // equal to Max, or a step larger than the span, gives a ratio under 1 and
                    // fails, as does a negative step on a rising range.
                    if ((Max - Min) / Step > MaxPossibilities)
                    {
                        return "按照当前设置，该参数有超过" + MaxPossibilities + "种选择，可选项过多，移动端APP无法使用此指标。\n可以增大最小值（减小最大值）或增大步长。";
                    }
                    else if ((Max - Min) / Step < 1)
                    {
                        return "按照当前步长，在最大值和最小值之间没有可选数值。";
                    }
                }
                return null;
            }
        }

        // 通过验证及其后面带有的消息
        public bool IsValid
        {
            get
            {
                // String ranges are always valid, whatever their bounds or choices.
                return Type == TYPE_STRING || (IsMinValid && IsMaxValid && IsStepValid);
            }
        }
        public string InvalidMessage
        {
            get
            {
                if(Type== TYPE_STRING)
                {
                    return string.Empty;
                }
                string minMsg = MinInvalidMessage;
                string maxMsg = MaxInvalidMessage;
                string stepMsg = StepInvalidMessage;
                // Each failing message ends with a newline, so a valid numeric range yields an
                // empty string rather than null.
                return (string.IsNullOrEmpty(minMsg) ? "" : minMsg + "\n") +
                    (string.IsNullOrEmpty(maxMsg) ? "" : maxMsg + "\n") +
                    (string.IsNullOrEmpty(stepMsg) ? "" : stepMsg + "\n");
            }
        }

        public IndicatorParamRange()
        { }

        public IndicatorParamRange(int type, List<string> strings)
        {
            Type = type;
            StringList = strings;
        }

        public IndicatorParamRange(int type, double min, double max, double step, int maxPossibilities=1000, double minLimit = double.MinValue, double maxLimit = double.MaxValue)
        {
            Type = type;
            Min = min;
            Max = max;
            Step = step;
            MaxPossibilities = maxPossibilities;
            MinLimit = minLimit;
            MaxLimit = maxLimit;
        }

        public override string ToString()
        {
            return "Type" + IndicatorParam.GetTypeName(Type) + "Min: " + Min + " Max: " + Max + " Step: " + Step;
        }

        /// <summary>
        /// Only the decimal type keeps fractions. Integer and string ranges truncate toward zero,
        /// so "7.8" gives 7, and non-numeric text throws.
        /// </summary>
        public double GetValueFromString(string value)
        {
            double res = System.Convert.ToDouble(value);
            if(Type == IndicatorParam.TYPE_DECIMAL)
            {
                return res;
            }
            return (int)res;
        }
    }
}
