/*
 * Describes one indicator function, its expression pattern and its parameter list, and turns the
 * parameters' current values into a rule. GetRuleJSON and GetRuleString walk Params in order and
 * return null at the first parameter whose current value fails validation. GetRuleErrorMessage
 * returns that same first failure message, and GetXMLEncodedRuleString escapes the GetRuleString
 * result. ToJSON writes the definition form, with parameter ranges and defaults, not current
 * values. Clone copies every parameter but shares the FunctionGroup reference.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
namespace quant.Models
{

    /// <summary>
    /// Indicator函数，无参，基本信息
    /// </summary>
    class IndicatorFunction : JSONData
    {
        /// <summary>
        /// 该指标的ID 从API类那里获取的指标ID 规则：1开头单位指标 2+ 组合指标
        /// 1. 1开头为单指标 含有一条指标公式 例：MACD=MACD(12,26,9)
        /// 2. 2 开头用于回测的由多个单指标组合成的组合指标 包含多条指标公式
        /// 3. 3 开头用于定重配置
        /// 4. 4 开头为选股标签 
        /// 例如：1 DMI  解析出三条指标公式 DMI+ : PDI=DMI第一个参数,DMI-:MDI=DMI第二个参数,DMI(N=?,N1=?):DMI 根据上面三条公式可以生成DMI1在策略中使用
        /// </summary>
        public string ID;
        /// <summary>
        /// 函数的名称
        /// </summary>
        public string Name;

        /// <summary>
        /// Neither constructor sets it; only Clone copies it.
        /// </summary>
        public string NameShorts;
        /// <summary>
        /// 底层的函数名如：DMI
        /// </summary>
        public string FunctionName;
        /// <summary>
        /// 该函数的描述
        /// </summary>
        public string Description;
        /// <summary>
        /// 该函数属于的指标函数的类别
        /// </summary>
        public string Category;
        /// <summary>
        /// 该函数最新的更新的时间 时间戳
        /// </summary>
        public string UpdatedTime;
        /// <summary>
        /// 底层支持的函数表达式模板
        /// </summary>
        public string Pattern;
        /// <summary>
        /// 该指标公式中需要设置的参数
        /// </summary>
        public List<IndicatorParam> Params;
        /// <summary>
        /// 该函数功能是否可用，即用户是否打算将该指标函数添加到最后的策略中，这样在将函数添加到全局的配置构件归类时可以有选择性的添加
        /// </summary>
        public bool IsEnabled = true;

        /// <summary>
        /// 该函数在default.json文件中的分类
        /// </summary>
        public IndicatorFunctionGroup FunctionGroup;

        public IndicatorFunction() { }

        /// <summary>
        /// Leaves Pattern and Params null. ToJSON and Clone iterate Params without a null check, so
        /// assign a list before calling them.
        /// </summary>
        public IndicatorFunction(string id, string name, string functionName, string description, string category,
            string updatedTime, IndicatorFunctionGroup group)
        {
            ID = id;
            Name = name;
            FunctionName = functionName;
            Description = description;
            Category = category;
            UpdatedTime = updatedTime;
            FunctionGroup = group;
        }

        public IndicatorFunction(string id, string name, string functionName, string description, string category,
            string updatedTime, string pattern, List<IndicatorParam> param, IndicatorFunctionGroup group)
        {
            ID = id;
            Name = name;
            FunctionName = functionName;
            Description = description;
            Category = category;
            UpdatedTime = updatedTime;
            Pattern = pattern;
            Params = param;
            FunctionGroup = group;
        }

        /// <summary>
        /// Any non-null function that is not a stop-loss counts as buy/sell, so null is neither
        /// kind.
        /// </summary>
        static public bool CheckIsBuySellIndicator(IndicatorFunction func)
        {
            if(func == null)
            {
                return false;
            }
            return !CheckIsStoplossIndicator(func);
        }

        static public bool CheckIsStoplossIndicator(IndicatorFunction func)
        {
            if (func == null)
            {
                return false;
            }
            int id;
            // Only the numeric IDs 1001, 1002 and 1003 count. An ID that does not parse as an int,
            // such as null or "1001a", gives false.
            return int.TryParse(func.ID, out id) && (id == 1001 || id == 1002 || id == 1003);
        }


        /// <summary>
        /// 产生表示该函数信息的JSON格式数据对象
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public override JToken ToJSON(int type=0)
        {
            JObject functionObject = new JObject();
            JArray jParams = new JArray(); 
            // int.Parse throws on a null or non-numeric ID, so the ID must be an integer string
            // here and in GetRuleJSON.
            functionObject["id"] = int.Parse(ID);
            functionObject["name"] = Name;
            functionObject["category"] = Category;
            functionObject["func_name"] = FunctionName;
            functionObject["pattern"] = Pattern;
            foreach (IndicatorParam param in Params)
            {
                jParams.Add(param.ToJSON());
            }
            functionObject["params"] = jParams;
            return functionObject;
        }

        /// <summary>
        /// 根据设置的参数产生交易规则的JSON格式数据
        /// </summary>
        /// <returns></returns>
        public JToken GetRuleJSON()
        {
            JObject ruleObject = new JObject();
            JArray jArgs = new JArray();
            ruleObject["ruleid"] = int.Parse(ID);
            if (Params != null)
            {
                foreach (IndicatorParam param in Params)
                {
                    // An invalid value anywhere makes the whole rule null rather than a partial
                    // argument list; GetRuleErrorMessage reports why.
                    if (!param.IsCurrentValueValid)
                    {
                        return null;
                    }
                    switch (param.Type)
                    {
                        case IndicatorParam.TYPE_INTEGER:
                            // The cast truncates, so a current value of 12.7 is sent as 12.
                            // Percent-multiple values fall to the default branch and keep their
                            // fraction, e.g. 0.05.
                            jArgs.Add((int)param.CurrentValue);
                            break;
                        case IndicatorParam.TYPE_STRING:
                            jArgs.Add(param.CurrentStringValue);
                            break;
                        default:
                            jArgs.Add(param.CurrentValue);
                            break;
                    }
                }
            }
            ruleObject["args"] = jArgs;
            return ruleObject;
        }

        public string GetRuleString()
        {
            // Each parameter's value replaces every "[Name]" placeholder in Pattern: with Pattern
            // "MA([N])" and N = 20 the result is "MA(20)". With Params null, Pattern comes back
            // unchanged.
            string ruleFunctionString = Pattern;
            if (Params != null)
            {
                foreach (IndicatorParam param in Params)
                {
                    if (!param.IsCurrentValueValid)
                    {
                        return null;
                    }
                    if (param.Type == IndicatorParam.TYPE_STRING)
                    {
                        ruleFunctionString = ruleFunctionString.Replace("[" + param.Name + "]", param.CurrentStringValue);
                    }
                    else
                    {
                        ruleFunctionString = ruleFunctionString.Replace("[" + param.Name + "]", param.CurrentValue.ToString());
                    }
                }
            }
            return ruleFunctionString;
        }
        /// <summary>
        /// Returns the message of the first parameter whose current value fails validation,
        /// matching the point where GetRuleJSON and GetRuleString stop, or null when all pass.
        /// </summary>
        public string GetRuleErrorMessage()
        {
            if(Params != null)
            {
                foreach (IndicatorParam param in Params)
                {
                    if (!param.IsCurrentValueValid)
                    {
                        return param.CurrentValueInvalidMessage;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 将指标的一个规则进行xml的转译
        /// </summary>
        /// <returns></returns>
        public string GetXMLEncodedRuleString()
        {
            // & is escaped first so the ampersands introduced by the later entities are not
            // escaped again; a null rule string passes through as null.
            return GetRuleString()?.Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("'", "&apos;");
        }

        public IndicatorFunction Clone()
        {
            // Params gets a fresh list of cloned parameters, while FunctionGroup stays the same
            // shared object.
            IndicatorFunction newFunction = new IndicatorFunction
            {
                ID = ID,
                Name = Name,
                NameShorts = NameShorts,
                FunctionName = FunctionName,
                Description = Description,
                Category = Category,
                UpdatedTime = UpdatedTime,
                Pattern = Pattern,
                IsEnabled = IsEnabled,
                FunctionGroup = FunctionGroup,
                Params = new List<IndicatorParam>()
            };
            foreach (IndicatorParam param in Params)
            {
                // IndicatorParam.Clone rebuilds the parameter from its JSON form, so each copy's
                // current value is reset to its default.
                newFunction.Params.Add(param.Clone());
            }
            return newFunction;
        }
    }
}
