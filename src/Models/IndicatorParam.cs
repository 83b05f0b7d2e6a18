/*
 * Holds one indicator parameter: its value type, its default and current values, and the ranges or
 * string choices that bound them. Numeric types keep their values in DefaultValue and
 * CurrentValue, while the string type uses DefaultStringValue, CurrentStringValue and the
 * StringList of the first range. Every validation pair works the same way: the message property
 * returns null when its check passes, and the matching Is property is true exactly when that
 * message is null or empty. ToJSON and GetIndicatorParamByJSON write and read the same keyed
 * layout, and Clone is a round trip through them.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace quant.Models
{

    /// <summary>
    /// Indicator的算法参数类
    /// </summary>
    class IndicatorParam : JSONData
    {
        /// <summary>
        /// 小数 值类型
        /// </summary>
        public const int TYPE_DECIMAL = 1;
        /// <summary>
        /// 整数 值类型
        /// </summary>
        public const int TYPE_INTEGER = 2;
        /// <summary>
        /// 百分数和倍数 值类型
        /// </summary>
        public const int TYPE_PERCENT_MULTI = 3;
        /// <summary>
        /// 字符串 值类型
        /// </summary>
        public const int TYPE_STRING = 4;

        /// <summary>
        /// 界面上按种类显示的参数：Bool 以下拉框从字符串列表中选择，即字符串值类型
        /// </summary>
        public static class ParamType
        {
            /// <summary>
            /// A Bool parameter is stored as a string choice, so it shares the string type's value
            /// fields and validation.
            /// </summary>
            public const int Bool = TYPE_STRING;
        }

        /// <summary>
        /// 值类型，可能是小数、整数、百分数和倍数、字符串等
        /// </summary>
        public int Type;
        /// <summary>
        /// 参数的名字
        /// </summary>
        public string Name;
        /// <summary>
        /// 参数的详细描述
        /// </summary>
        public string Description;

        /// <summary>
        /// 默认值
        /// </summary>
        public double DefaultValue = double.NaN;

        /// <summary>
        /// 默认字符串值
        /// </summary>
        public string DefaultStringValue = "";
        /// <summary>
        /// 用户设置的当前值
        /// </summary>
        public double CurrentValue = double.NaN;
        /// <summary>
        /// 当前字符串值，用于字符串类型时保存用户设置的当前值
        /// </summary>
        public string CurrentStringValue;
        /// <summary>
        /// 指标参数的取值约束
        /// </summary>
        public List<IndicatorParamRange> RangeList;

        /// <summary>
        /// EnsureType runs first, so an undefined type throws before any field is set. The default
        /// value and range list come from the type.
        /// </summary>
        public IndicatorParam(int type)
        {
            EnsureType(type);
            Type = type;
            DefaultValue = GetDefaultValueByType(type);
            RangeList = GetDefaultRangeList(type);
        }
        
        public IndicatorParam(int type, string name)
        {
            EnsureType(type);
            Type = type;
            Name = name;
            DefaultValue = GetDefaultValueByType(type);
            RangeList = GetDefaultRangeList(type);
        }

        /// <summary>
        /// Unlike the other constructors, this one takes the range list as given, so a null or
        /// empty list is possible and is reported by InvalidMessage. CurrentValue stays NaN until
        /// set.
        /// </summary>
        public IndicatorParam(int type, string name, string description, double defaultValue,
             List<IndicatorParamRange> rangeList)
        {
            EnsureType(type);
            Type = type;
            Name = name;
            DefaultValue = defaultValue;
            Description = description;
            RangeList = rangeList;
        }

        /// <summary>
        /// 确保参数类型是合法的，如果不合法会抛出异常
        /// </summary>
        /// <param name="type"></param>
        public static void EnsureType(int type)
        {
            // The four types are the contiguous values 1 to 4, so a bounds check suffices; 0 or 5
            // throws.
            if (type < TYPE_DECIMAL || type > TYPE_STRING)
            {
                throw new System.Exception("IndicatorParam type \"" + type + "\" is not defined!");
            }
        }

        /// <summary>
        /// 获取所有可能的参数类型大集合
        /// </summary>
        /// <returns></returns>
        public static List<int> GetTypeList()
        {
            return new List<int>
            {
                TYPE_DECIMAL,
                TYPE_INTEGER,
                TYPE_PERCENT_MULTI,
                TYPE_STRING
            };
        }

        /// <summary>
        /// 根据参数类型，获得参数类型的中文描述
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetTypeName(int type)
        {
            EnsureType(type);
            switch (type)
            {
                case TYPE_DECIMAL:
                    return "小数";
                case TYPE_INTEGER:
                    return "整数";
                case TYPE_PERCENT_MULTI:
                    return "百分比和倍数";
                case TYPE_STRING:
                    return "字符串";
            }
            return string.Empty;
        }

        /// <summary>
        /// 根据参数类型的中文描述，返回相应参数的类型型数值
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static int GetTypeByName(string name)
        {
            if (name == null)
            {
                throw new System.Exception("IndicatorParam type name can not be null");
            }
            // Matching is exact, and the names are the same strings GetTypeName returns, so the
            // two convert back and forth.
            switch (name)
            {
                case "小数":
                    return TYPE_DECIMAL;
                case "整数":
                    return TYPE_INTEGER;
                case "百分比和倍数":
                    return TYPE_PERCENT_MULTI;
                case "字符串":
                    return TYPE_STRING;
            }
            throw new System.Exception("IndicatorParam type name \"" + name + "\" is not defined!");
        }

        /// <summary>
        /// 根据参数类型的英文描述，返回相应参数的类型型数值
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static int GetTypeByEnglishName(string name)
        {
            if (name == null)
            {
                throw new System.Exception("IndicatorParam type name can not be null");
            }
            // These are the "key" values ToJSON writes, so parameter JSON round-trips through this
            // lookup.
            switch (name)
            {
                case "DECIMAL":
                    return TYPE_DECIMAL;
                case "INT":
                    return TYPE_INTEGER;
                case "RATIO":
                    return TYPE_PERCENT_MULTI;
                case "STRING":
                    return TYPE_STRING;
            }
            throw new System.Exception("IndicatorParam type name \"" + name + "\" is not defined!");
        }

        /// <summary>
        /// 根据参数的类型，返回特定类型参数的最大最小值取值范围的集合
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static List<IndicatorParamRange> GetDefaultRangeList(int type)
        {
            EnsureType(type);
            List<IndicatorParamRange> res = new List<IndicatorParamRange>();
            switch (type)
            {
                case TYPE_DECIMAL:
                    // The decimal default of 0.1 to 10 in steps of 0.1 gives (10 - 0.1) / 0.1 = 99
                    // choices, under the 1000 allowed. This class's type constants 1 and 2 have
                    // the same values as IndicatorParamRange's decimal and integer types.
                    res.Add(new IndicatorParamRange(TYPE_DECIMAL, 0.1, 10, 0.1, 1000, double.MinValue, double.MaxValue));
                    break;
                case TYPE_INTEGER:
                    res.Add(new IndicatorParamRange(TYPE_INTEGER, 1, 100, 1, 1000, double.MinValue, double.MaxValue));
                    break;
                case TYPE_PERCENT_MULTI:
                    // Percent-multiple gets two ranges. Index 0 holds a fraction from 0.01 to 1,
                    // with hard limits 0 and 1 and at most 100 choices. Index 1 holds a multiple
                    // from 1 to 10 that may not go below 1. The JSON reader and writer rely on
                    // this order.
                    res.Add(new IndicatorParamRange(TYPE_DECIMAL, 0.01, 1, 0.01, 100, 0, 1));
                    res.Add(new IndicatorParamRange(TYPE_INTEGER, 1, 10, 1, 1000, 1, double.MaxValue));
                    break;
                case TYPE_STRING:
                    // IndicatorParamRange's string type is 3, not this class's 4. The choice list
                    // starts empty and is filled by GetIndicatorParamByJSON.
                    res.Add(new IndicatorParamRange(IndicatorParamRange.TYPE_STRING, new List<string>()));
                    break;
                default:
                    throw new System.Exception("IndicatorParam type name \"" + type + "\" is not defined!");
            }
            return res;
        }

        /// <summary>
        /// 根据指定类型，返回该参数对应的默认值
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static double GetDefaultValueByType(int type)
        {
            EnsureType(type);
            double res;
            switch (type)
            {
                case TYPE_DECIMAL:
                    res = 0.1;
                    break;
                case TYPE_INTEGER:
                    res = 1;
                    break;
                case TYPE_PERCENT_MULTI:
                    res = 0.1;
                    break;
                case TYPE_STRING:
                    // String parameters validate and serialize DefaultStringValue, not this
                    // number.
                    res = 0;
                    break;
                default:
                    throw new System.Exception("IndicatorParam type name \"" + type + "\" is not defined!");
            }
            return res;
        }

        /// <summary>
        /// 根据解析好的json数据 返回参数的信息
        /// </summary>
        /// <param name="jt">Json解析Object</param>
        /// <returns>IndicatorParam对象</returns>
        public static IndicatorParam GetIndicatorParamByJSON(JToken jt)
        {
            // name, params.key and params.default are required: if one is missing, the lookup or
            // its ToString call throws. A missing comment becomes an empty description.
            IndicatorParam indicatorParam = new IndicatorParam(GetTypeByEnglishName(jt["params"]["key"].ToString()), jt["name"].ToString())
            {
                Description = jt["comment"] != null ? jt["comment"].ToString() : string.Empty
            };
            //设置当前的默认值
            string defaultValue = jt["params"]["default"].ToString();
            if (indicatorParam.Type == TYPE_STRING)
            {
                // The STRINGS array must be present and replaces the empty choice list set by the
                // constructor. The default string becomes both the default and the current value
                // without being checked against the choices.
                indicatorParam.RangeList[0].StringList = new List<string>();
                foreach (JToken jtn in (JArray)jt["params"]["STRINGS"])
                {
                    indicatorParam.RangeList[0].StringList.Add(jtn.ToString());
                }
                indicatorParam.DefaultStringValue = defaultValue;
                indicatorParam.CurrentStringValue = defaultValue;
            }
            else
            {
                //根据参数的范围取值来初始化
                if (indicatorParam.Type == TYPE_DECIMAL || indicatorParam.Type == TYPE_INTEGER)
                {
                    // If FROM, TO or STEP is missing or not numeric, the cast throws and the whole
                    // range list is reset to the type defaults, discarding any bound already
                    // copied.
                    try
                    {
                        indicatorParam.RangeList[0].Min = (double)jt["params"]["FROM"];
                        indicatorParam.RangeList[0].Max = (double)jt["params"]["TO"];
                        indicatorParam.RangeList[0].Step = (double)jt["params"]["STEP"];
                    }
                    catch
                    {
                        indicatorParam.RangeList = GetDefaultRangeList(indicatorParam.Type);
                    }
                }
                else if (indicatorParam.Type == TYPE_PERCENT_MULTI)
                {
                    try
                    {
                        // PERCENT bounds are stored as whole percents and divided by 100, so FROM
                        // 1, TO 100, STEP 1 become 0.01, 1 and 0.01. MULTIPLE bounds are used as
                        // they are. Any failure, including a missing MULTIPLE object, resets both
                        // ranges to the defaults.
                        indicatorParam.RangeList[0].Min = (double)jt["params"]["PERCENT"]["FROM"] / 100;
                        indicatorParam.RangeList[0].Max = (double)jt["params"]["PERCENT"]["TO"] / 100;
                        indicatorParam.RangeList[0].Step = (double)jt["params"]["PERCENT"]["STEP"] / 100;

                        indicatorParam.RangeList[1].Min = (double)jt["params"]["MULTIPLE"]["FROM"];
                        indicatorParam.RangeList[1].Max = (double)jt["params"]["MULTIPLE"]["TO"];
                        indicatorParam.RangeList[1].Step = (double)jt["params"]["MULTIPLE"]["STEP"];
                    }
                    catch
                    {
                        indicatorParam.RangeList = GetDefaultRangeList(TYPE_PERCENT_MULTI);
                    }
                }

                // A trailing percent sign marks a fraction: "5%" becomes 0.05 and "3" stays 3.
                // double.Parse is outside the try, so non-numeric default text throws to the
                // caller.
                if (defaultValue.IndexOf("%") > -1)
                {
                    indicatorParam.DefaultValue = double.Parse(defaultValue.Replace("%", "")) / 100;
                }
                else
                {
                    indicatorParam.DefaultValue = double.Parse(defaultValue);
                }
                // A freshly read parameter starts with its current value equal to the default.
                indicatorParam.CurrentValue = indicatorParam.DefaultValue;
            }
            return indicatorParam;
        }

        /// <summary>
        /// 获得当前参数类型的中文描述
        /// </summary>
        public string TypeName
        {
            get
            {
                return GetTypeName(Type);
            }
        }

        // 通过验证及其后面带有的消息
        /// <summary>
        ///当前参数设置是否验证通过 如果返回false则可以通过查看详细的错误消息 InValidMessage
        /// </summary>
        public bool IsNameValid
        {
            get
            {
                return string.IsNullOrEmpty(NameInvalidMessage);
            }
        }
        /// <summary>
        /// 当前参数参数设置中无效的错误消息提示
        /// </summary>
        public string NameInvalidMessage
        {
            get
            {
                // The checks run in order and the first failure wins: blank, longer than 20
                // characters, anything other than ASCII letters and digits, then a leading digit.
                // "1abc" passes the character check and fails on the leading digit.
                if (string.IsNullOrWhiteSpace(Name))
                {
                    return "指标公式参数名不能为空";
                }
                if(Name.Length > 20)
                {
                    return "指标参数名不能大于20个字符";
                }
                if (!System.Text.RegularExpressions.Regex.IsMatch(Name, @"^[0-9A-Za-z]+$"))
                {
                    return "指标公式参数名只能包含字母和数字";
                }
                if (System.Text.RegularExpressions.Regex.IsMatch(Name, @"^\d"))
                {
                    return "指标公式参数名不能以数字开头";
                }
                return null;
            }
        }

        // 验证参数默认值是否可用及其后面带有的消息
        /// <summary>
        ///当前参数设置是否验证通过 如果返回false则可以通过查看详细的错误消息 InValidMessage
        /// </summary>
        public bool IsDefaultValueValid
        {
            get
            {
                return string.IsNullOrEmpty(DefaultValueInvalidMessage);
            }
        }
        /// <summary>
        /// 当前参数参数设置中无效的错误消息提示
        /// </summary>
        public string DefaultValueInvalidMessage
        {
            get
            {
                if (Type == TYPE_STRING)
                {
                    // A string default must match one of the choices exactly, including case.
                    if (RangeList[0].StringList.IndexOf(DefaultStringValue) < 0)
                    {
                        return "默认值不在可选范围内，当前可选范围为[ " + string.Join(", ", RangeList[0].StringList) + " ]";
                    }
                }
                else
                {
                    if (double.IsNaN(DefaultValue))
                    {
                        return "默认值需要是一个有效的数值";
                    }
                    bool flag = false;
                    foreach(var item in RangeList)
                    {
                        // Only ranges with both bounds set count, and the default passes if any
                        // one of them contains it, bounds included; the step grid is not checked.
                        // For percent-multiple, 0.05 fits [0.01, 1] and 3 fits [1, 10], while
                        // 0.005 fits neither.
                        if(!double.IsNaN(item.Min) && !double.IsNaN(item.Max))
                        {
                            flag = flag || (DefaultValue >= item.Min && DefaultValue <= item.Max);
                        }
                    }
                    if (!flag)
                    {
                        return "默认值不在设置的数值范围内";
                    }
                }
                return null;
            }
        }

        // 验证参数当前值是否可用及其后面带有的消息
        /// <summary>
        ///当前参数设置是否验证通过 如果返回false则可以通过查看详细的错误消息 InValidMessage
        /// </summary>
        public bool IsCurrentValueValid
        {
            get
            {
                return string.IsNullOrEmpty(CurrentValueInvalidMessage);
            }
        }
        /// <summary>
        /// 当前参数参数设置中无效的错误消息提示
        /// </summary>
        public string CurrentValueInvalidMessage
        {
            get
            {
                if (Type == TYPE_STRING)
                {
                    if (RangeList[0].StringList.IndexOf(CurrentStringValue) < 0)
                    {
                        return "当前值不在可选范围内，当前可选范围为[ " + string.Join(", ", RangeList[0].StringList) + " ]";
                    }
                }
                else
                {
                    if (double.IsNaN(CurrentValue))
                    {
                        return "不是一个有效的数值";
                    }
                    bool flag = false;
                    List<string> rangeStrings = new List<string>();
                    foreach (var item in RangeList)
                    {
                        if(!double.IsNaN(item.Min) && !double.IsNaN(item.Max))
                        {
                            // Ranges whose bounds are set are listed in the message, so a failing
                            // percent-multiple value reports "[0.01, 1] 和 [1, 10]". As with the
                            // default, the value need not lie on a step.
                            rangeStrings.Add("[" + item.Min + ", " + item.Max + "]");
                            flag = flag || (CurrentValue >= item.Min && CurrentValue <= item.Max);
                        }
                    }
                    if (!flag)
                    {
                        return "当前数值不在可选的数值范围内，取值范围为: " + string.Join(" 和 ", rangeStrings) ?? "";
                    }
                }
                return null;
            }
        }

        /// <summary>
        ///当前参数设置是否验证通过 如果返回false则可以通过查看详细的错误消息 InValidMessage
        /// </summary>
        public bool IsValid
        {
            get
            {
                return string.IsNullOrEmpty(InvalidMessage);
            }
        }
        /// <summary>
        /// 当前参数参数设置中无效的错误消息提示
        /// </summary>
        public string InvalidMessage
        {
            get
            {
                // Checks the name, then that a first range exists, then the default, then each
                // range's bounds and step, and returns the first failure. The current value is not
                // part of this result. String ranges return an empty message and are passed over.
                string nameMsg = NameInvalidMessage;
                if (!string.IsNullOrEmpty(nameMsg))
                {
                    return nameMsg;
                }
                if(RangeList == null || RangeList.Count == 0 || RangeList[0] == null)
                {
                    return "指标公式参数最大值，最小值，步长，默认值不能为空";
                }
                string defaultValueMsg = DefaultValueInvalidMessage;
                if (!string.IsNullOrEmpty(defaultValueMsg))
                {
                    return defaultValueMsg;
                }
                foreach(var item in RangeList)
                {
                    string msg = item.InvalidMessage;
                    if (!string.IsNullOrEmpty(msg))
                    {
                        return msg;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// 参数类型描述中根据传入参数的字符串类型值返回相应的数值类型
        /// </summary>
        /// <param name="value">参数的字符串类型描述</param>
        /// <returns>相应字符串类型的数值类型</returns>
        public double GetDefaultVlaueFromString(string value)
        {
            // Decimal values come back as parsed, and integers truncate toward zero, so "3.9"
            // gives 3. Any other type, the string type included, takes the percent-multiple path:
            // below 1 the value rounds to two places through decimal ("0.256" gives 0.26),
            // otherwise it truncates ("2.5" gives 2). Text that is not a number throws.
            double res = System.Convert.ToDouble(value);
            if (Type == IndicatorParam.TYPE_DECIMAL)
            {
                return res;
            }
            else if (Type == IndicatorParam.TYPE_INTEGER)
            {
                return (int)res;
            }
            if (res < 1)
            {
                return (double)decimal.Round(decimal.Parse(value), 2);
            }
            else
            {
                return (int)res;
            }
        }

        /// <summary>
        /// 获得参数的描述字符串
        /// </summary>
        /// <returns>参数的描述字符串</returns>
        public string GetDescription()
        {
            List<string> ranges = new List<string>();
            if(RangeList != null)
            {
                // String parameters list their choices, and numeric ones give one "[min, max]" per
                // range, so an integer default reads "取值范围为：[1, 100]。" after an optional
                // description line.
                if (Type == IndicatorParam.TYPE_STRING)
                {
                    ranges = RangeList[0].StringList;
                }
                else
                {
                    foreach (var item in RangeList)
                    {
                        ranges.Add("[" + item.Min.ToString() + ", " + item.Max.ToString() + "]");
                    }
                }
            }
            if(ranges.Count > 0)
            {
                return (string.IsNullOrEmpty(Description) ? "" : "描述：" + Description + "\n") + 
                    "取值范围为：" + string.Join(", ", ranges) + "。";
            }
            else if (!string.IsNullOrEmpty(Description))
            {
                return Description + "。";
            } 
            else
            {
                return "暂无描述。";
            }
        }
        /// <summary>
        /// 用当前设置好的默认值替换参数的值
        /// </summary>
        /// <param name="value">设置好的默认值</param>
        public void SetCurrentValue(object value)
        {
            // For the string type, any non-string value becomes null, which then fails
            // current-value validation.
            if (Type == TYPE_STRING)
            {
                CurrentStringValue = value as string;
                return;
            }
            if(value is string)
            {
                // A failed parse leaves CurrentValue at 0, not NaN, so "abc" is stored as 0.
                // Values of other types, such as long or float, leave CurrentValue unchanged.
                double.TryParse((string)value, out CurrentValue);
                return;
            }
            if(value is int)
            {
                CurrentValue = (int)value;
                return;
            }
            if(value is double)
            {
                CurrentValue = (double)value;
                return;
            }
        }

        /// <summary>
        /// 指定默认配置文件中使用的type值
        /// 将当前的对象按照一定的规则转化为一个JSON对象
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        override public JToken ToJSON( int type=0)
        {
            JObject dealedJObject = new JObject();
            JObject jObject = new JObject
            {
                {"name", Name },
                {"comment", Description },
                {"params", dealedJObject }
            };
            switch (Type)
            {
                case TYPE_DECIMAL:
                    // Decimal bounds are written as they are, while the integer case below
                    // truncates them to int; both write the default as text.
                    dealedJObject["FROM"] = RangeList[0].Min;
                    dealedJObject["TO"] = RangeList[0].Max;
                    dealedJObject["STEP"] = RangeList[0].Step;
                    dealedJObject["default"] = DefaultValue.ToString();
                    dealedJObject["key"] = "DECIMAL";
                    break;
                case TYPE_INTEGER:
                    dealedJObject["FROM"] = (int)RangeList[0].Min;
                    dealedJObject["TO"] = (int)RangeList[0].Max;
                    dealedJObject["STEP"] = (int)RangeList[0].Step;
                    dealedJObject["default"] = DefaultValue.ToString();
                    dealedJObject["key"] = "INT";
                    break;
                case TYPE_PERCENT_MULTI:
                    JObject percentObject = new JObject();
                    // Fractions go back to whole percents, so 0.01 becomes 1. Rounding comes first
                    // so that binary error, such as 0.29 * 100 = 28.999..., does not lose a point.
                    // MULTIPLE is written only when a second range exists.
                    percentObject.Add("FROM", (int)System.Math.Round(RangeList[0].Min * 100));
                    percentObject.Add("TO", (int)System.Math.Round(RangeList[0].Max * 100));
                    percentObject.Add("STEP", (int)System.Math.Round(RangeList[0].Step * 100));
                    dealedJObject["PERCENT"] = percentObject;
                    if (RangeList.Count > 1)
                    {
                        JObject multipleObject = new JObject();
                        multipleObject.Add("FROM", (int)RangeList[1].Min);
                        multipleObject.Add("TO", (int)RangeList[1].Max);
                        multipleObject.Add("STEP", (int)RangeList[1].Step);
                        dealedJObject["MULTIPLE"] = multipleObject;
                    }
                    if (DefaultValue < 1)
                    {
                        // Converting to decimal keeps 0.29 at 29 rather than 28 before the cast
                        // truncates, so 0.05 is written as "5%" and 0.125 as "12%". Defaults of 1
                        // or more are truncated, so 2.5 becomes 2.
                        dealedJObject["default"] = (int)((decimal)DefaultValue * 100) + "%";
                    }
                    else
                    {
                        dealedJObject["default"] = (int)DefaultValue;
                    }
                    dealedJObject["key"] = "RATIO";
                    break;
                case TYPE_STRING:
                    JArray cStrings = new JArray();
                    foreach (var item in RangeList[0].StringList)
                    {
                        cStrings.Add(item);
                    }
                    dealedJObject["STRINGS"] = cStrings;
                    dealedJObject["default"] = DefaultStringValue;
                    dealedJObject["key"] = "STRING";
                    break;
            }
            return jObject;
        }

        /// <summary>
        /// 克隆一个当前的indicator参数类的对象
        /// </summary>
        /// <returns></returns>
        public IndicatorParam Clone()
        {
            // The copy is rebuilt from the JSON layout, so only what ToJSON writes survives.
            // Current values return to the defaults, and percent defaults lose precision as ToJSON
            // truncates them. Range limits and choice caps come from the type defaults. A
            // percent-multiple parameter without a second range falls back to the default ranges.
            return GetIndicatorParamByJSON(ToJSON(0));
        }
    }
}
