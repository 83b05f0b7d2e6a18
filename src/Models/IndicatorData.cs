/*
 * Holds one formula indicator as exchanged with the server. A static parser turns a JSON token
 * into an instance, ToJSON turns an instance back into the upload payload, and Clone chains the
 * two. Type codes and state strings are converted through the static lookup helpers, which both
 * the parser and ToJSON call. Each validation property returns a user-facing message or null, and
 * InvalidMessage chains them in a fixed order so only the first problem is shown. Owner defaults
 * come from the process-wide User instance, which both the field initializer and the parser read,
 * and IndicatorPublishParams builds a separate publish request body.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using quant.Utils;

namespace quant.Models
{
    class IndicatorData : JSONData, ICloneable
    {
        /// <summary>
        /// Type codes form the contiguous range 1 to 3 that EnsureType checks, so adding a type
        /// means widening that check and every switch below.
        /// </summary>
        public const int TYPE_TECH_INDEX = 1; 
        public const int TYPE_SHAPE = 2;
        public const int TYPE_OTHERS = 3;

        /// <summary>
        /// Evaluated on every construction, including inside the parser before it overwrites the
        /// owner, so constructing an instance needs User.GetInstance() to return a user.
        /// </summary>
        public int OwnerId = User.GetInstance().UserId;
        public int IndicatorID;
        public bool IsPublished;
        public bool IsLimited;
        public bool IsTheme;
        public bool IsPurchased;
        public string OwnerName;
        public string OwnerAvatar;
        /// <summary>
        /// Starts at 1; the parser replaces it only when the payload carries major_ver.
        /// </summary>
        public int MajorVersion = 1;
        public int MinorVersion;
        public int SubCount;
        public int Type;
        public IndicatorState State;
        public IndicatorState StoreState;
        public string StateDesc;
        public string Name;
        public int Points;
        public int QCoin;
        /// <summary>
        /// Index into TestCases; the parser always resets it to 0.
        /// </summary>
        public int ActiveTestCase;

        public string ArticleUrl;
        public string Pattern;
        public string FunctionName;
        public string Formula;
        /// <summary>
        /// Mapped to and from the JSON key description.
        /// </summary>
        public string Descriptoin;
        public List<string> Keywords;
        public List<IndicatorParam> Params;
        public List<IndicatorTestCase> TestCases;
        /// <summary>
        /// Filled only by the parser from random_cases; ToJSON does not send it, so a Clone starts
        /// with it empty.
        /// </summary>
        public List<IndicatorTestCase> RandomCases;

        /// <summary>
        /// Accepts only 1, 2 or 3; for example 0 or 4 throws with the value in the message. Called
        /// by the lookups below and by the typed constructor.
        /// </summary>
        public static void EnsureType(int type) {
            if (type >= TYPE_TECH_INDEX && type <= TYPE_OTHERS) return;
            throw new Exception("Indicator type \"" + type + "\" is not defined!");
        }

        /// <summary>
        /// Returns a fresh list on each call, in the order of the constants, so callers may modify
        /// it.
        /// </summary>
        public static List<int> GetTypeList() {
            return new List<int>() {
                TYPE_TECH_INDEX, TYPE_SHAPE, TYPE_OTHERS
            };
        }

        /// <summary>
        /// Returns the display label. The default branch is reached only by values EnsureType has
        /// already rejected, so the empty string is never returned.
        /// </summary>
        public static string GetTypeName(int type) {
            IndicatorData.EnsureType(type);

            switch (type) {
                case TYPE_TECH_INDEX:
                    return "技术指标";
                case TYPE_SHAPE:
                    return "K线形态";
                case TYPE_OTHERS:
                    return "其他类型";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Produces the symbol that ToJSON sends as type, which GetTypeBySymbolName reads back to
        /// the same code.
        /// </summary>
        public static string GetTypeSymbolName(int type) {
            IndicatorData.EnsureType(type);

            switch (type) {
                case TYPE_TECH_INDEX:
                    return "INDEX";
                case TYPE_SHAPE:
                    return "SHAPE";
                case TYPE_OTHERS:
                    return "OTHERS";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Inverse of GetTypeName: only an exact label matches, so surrounding whitespace or extra
        /// text throws rather than defaulting.
        /// </summary>
        public static int GetTypeByName(string name) {

            if (name == null) {
                throw new Exception("Indicator type name can not be null");
            }

            switch (name) {
                case "技术指标":
                    return IndicatorData.TYPE_TECH_INDEX;
                case "K线形态":
                    return IndicatorData.TYPE_SHAPE;
                case "其他类型":
                    return IndicatorData.TYPE_OTHERS;
                default:
                    throw new Exception("Indicator type name \"" + name + "\" is not defined!");
            }
        }

        /// <summary>
        /// Accepts the three symbols plus SIGNAL and FILTER as aliases, then falls back to the
        /// display labels; for example SIGNAL gives 1 and a Chinese label gives its code. Anything
        /// else throws from GetTypeByName, and null throws here.
        /// </summary>
        public static int GetTypeBySymbolName(string symbolName) {

            if (symbolName == null) {
                throw new Exception("Indicator type symbolName can not be null");
            }

            switch (symbolName) {
                case "INDEX":
                case "SIGNAL":
                    return IndicatorData.TYPE_TECH_INDEX;
                case "SHAPE":
                case "FILTER":
                    return IndicatorData.TYPE_SHAPE;
                case "OTHERS":
                    return IndicatorData.TYPE_OTHERS;
                default:
                    return IndicatorData.GetTypeByName(symbolName);
            }
        }

        /// <summary>
        /// Maps the review state text to the AUTO_ values, accepting both the prefixed and bare
        /// spellings of REJECTED and AUDITED. Unknown, null or empty text gives NULL instead of
        /// throwing, so an unexpected server state does not break parsing.
        /// </summary>
        public static IndicatorState GetStateByName(string state)
        {
            if (string.IsNullOrEmpty(state))
            {
                return IndicatorState.NULL;
            }

            switch (state)
            {
                case "PENDING":
                    return IndicatorState.AUTO_PENDING;
                case "AUDITTING":
                    return IndicatorState.AUTO_AUDITTING;
                case "AUTO_REJECTED":
                case "REJECTED":
                    return IndicatorState.AUTO_REJECTED;
                case "AUTO_AUDITED":
                case "AUDITED":
                    return IndicatorState.AUTO_AUDITED;
                default:
                    return IndicatorState.NULL;
            }
        }

        /// <summary>
        /// Maps the store review state the same way but into the STORE_ values, with bare names
        /// only; for example AUTO_AUDITED gives NULL here.
        /// </summary>
        public static IndicatorState GetStoreStateByName(string storeState)
        {
            if (string.IsNullOrEmpty(storeState))
            {
                return IndicatorState.NULL;
            }

            switch (storeState)
            {
                case "PENDING":
                    return IndicatorState.STORE_PENDING;
                case "AUDITTING":
                    return IndicatorState.STORE_AUDITTING;
                case "REJECTED":
                    return IndicatorState.STORE_REJECTED;
                case "AUDITED":
                    return IndicatorState.STORE_AUDITED;
                default:
                    return IndicatorState.NULL;
            }
        }

        // 静态方法，执行指标公式时默认的对比股票
        public static List<IndicatorTestCase> GetIndicatorDefaultTestCaseList() {
            // Builds three index symbols with the current year as a new list on each call, so
            // instances never share test case objects.
            return new List<IndicatorTestCase>() {
                new IndicatorTestCase("SH000001", "上证综指", DateTime.Now.Year),
                new IndicatorTestCase("SZ399001", "深证成指", DateTime.Now.Year),
                new IndicatorTestCase("SZ399006", "创业板指", DateTime.Now.Year),
            };
        }

        // 将指标他人的数据转换成结构体
        public static IndicatorData GetIndicatorByIndicatorJSON(JToken indicator)
        {

            // The parameterless constructor runs first, so Type, Params, TestCases and RandomCases
            // start from defaults that the steps below overwrite or fill. GetTypeBySymbolName
            // throws on an unknown type, which aborts the whole parse.
            IndicatorData indicatorData = new IndicatorData()
            {
                IndicatorID = JSONHelper.GetDataByName<int>(indicator, "id"), // 仅在作者有权限查看指标情况下获取到id
                Name = JSONHelper.GetDataByName<string>(indicator, "name"),
                Descriptoin = JSONHelper.GetDataByName<string>(indicator, "description"),
                Pattern = JSONHelper.GetDataByName<string>(indicator, "pattern"),
                Formula = JSONHelper.GetDataByName<string>(indicator, "formula"),
                Type = IndicatorData.GetTypeBySymbolName(JSONHelper.GetDataByName<string>(indicator, "type")),
                IsPublished = JSONHelper.GetDataByName<bool>(indicator, "published"),
                IsTheme = JSONHelper.GetDataByName<bool>(indicator, "themed", JTokenType.Boolean),
            };

            // qcoin must be present in the payload. A string value of any text yields 0, and a
            // number is cast to int.
            var type = indicator["qcoin"].Type;
            if (type.ToString().Equals("String"))
            {
                // 用于兼容0充币价格里面为$0.00
                indicatorData.QCoin = 0;
            }
            else
            {
                indicatorData.QCoin = (int)indicator["qcoin"];
            }
            // Same rule for points: any string value becomes 0, and a number is cast to int.
            type = indicator["points"].Type;
            if (type.ToString().Equals("String"))
            {
                // 用于兼容0充币价格里面为$0.00
                indicatorData.Points = 0;
            }
            else
            {
                indicatorData.Points = (int)indicator["points"];
            }

            if (indicator["function_name"] != null) {
                indicatorData.FunctionName = indicator["function_name"].ToString();
            }

            // Keywords stays null when the key is absent, and ToJSON then sends an empty array.
            if (indicator["keywords"] != null)
            {
                indicatorData.Keywords = new List<string>();
                IEnumerable<JToken> jaKeywords = indicator["keywords"];
                foreach (JToken jtKeywords in jaKeywords)
                {
                    indicatorData.Keywords.Add(jtKeywords.ToString());
                }
            }

            indicatorData.Params = new List<IndicatorParam>();

            // params is required, since enumerating a missing key would fail; each entry is parsed
            // by IndicatorParam.
            IEnumerable<JToken> jaParams = indicator["params"];
            foreach (JToken jtParam in jaParams) {
                indicatorData.Params.Add(IndicatorParam.GetIndicatorParamByJSON(jtParam));
            }

            indicatorData.ActiveTestCase = 0;
            // Parsed cases overwrite the three default slots in place. test_cases fills slots 0 to
            // 2 from its first three entries, while the single test_case form replaces only slot 0
            // and keeps the default indices in slots 1 and 2.
            if (indicator["test_cases"] != null)
            {
                for (int j = 0; j < 3; j++)
                {
                    indicatorData.TestCases[j] = IndicatorTestCase.GetIndicatorTestCaseByJSON(indicator["test_cases"][j]);
                }
            }
            else if (indicator["test_case"] != null)
            {
                indicatorData.TestCases[0] = IndicatorTestCase.GetIndicatorTestCaseByJSON(indicator["test_case"]);
            }

            if (indicator["random_cases"] != null)
            {
                // Entries are appended to the empty list created by the constructor.
                JArray jaTestCases = (JArray)indicator["random_cases"];
                foreach (JToken jtTestCase in jaTestCases)
                {
                    indicatorData.RandomCases.Add(IndicatorTestCase.GetIndicatorTestCaseByJSON(jtTestCase));
                }
            }
            
            // Themed indicators get owner id 0 and a fixed name and avatar. Otherwise, when
            // user_id equals the logged-in user, the owner details come from the local User so the
            // current nickname and avatar are shown; other owners are read from nickname and
            // headimgurl.
            if (indicatorData.IsTheme)
            {
                indicatorData.OwnerId = 0;
                indicatorData.OwnerName = "量化大师";
                indicatorData.OwnerAvatar = "http://img.indicators.example/theme-indicator-icon.jpg";
            }
            else {
                if (JSONHelper.GetDataByName<int>(indicator, "user_id") == User.GetInstance().UserId)
                {
                    indicatorData.OwnerId = User.GetInstance().UserId;
                    indicatorData.OwnerName = User.GetInstance().Nickname;
                    indicatorData.OwnerAvatar = User.GetInstance().Avatar;
                }
                else
                {
                    indicatorData.OwnerId = JSONHelper.GetDataByName<int>(indicator, "user_id");
                    indicatorData.OwnerName = JSONHelper.GetDataByName<string>(indicator, "nickname");
                    indicatorData.OwnerAvatar = JSONHelper.GetDataByName<string>(indicator, "headimgurl");
                }
            }

            // A missing key gives null text, which both lookups map to NULL.
            indicatorData.State = GetStateByName(indicator["state"]?.ToString());
            indicatorData.StoreState = GetStoreStateByName(indicator["publish_state"]?.ToString());

            if (indicator["state_desc"] != null)
            {
                indicatorData.StateDesc = indicator["state_desc"].ToString();
            }

            // purchased is honoured only when either review state is audited; in every other state
            // IsPurchased is false even if the payload says true.
            if (indicatorData.State == IndicatorState.AUTO_AUDITED || indicatorData.StoreState == IndicatorState.STORE_AUDITED)
            {
                if (indicator["purchased"] != null && (bool)indicator["purchased"])
                {
                    indicatorData.IsPurchased = true;
                }
                else
                {
                    indicatorData.IsPurchased = false;
                }
            }
            else {
                indicatorData.IsPurchased = false;
            }

            // When these keys are absent, the version and subscription fields keep their defaults:
            // MajorVersion 1, the others 0.
            if (indicator["major_ver"] != null)
            {
                indicatorData.MajorVersion = JSONHelper.GetDataByName<int>(indicator, "major_ver");
            }

            if (indicator["minor_ver"] != null)
            {
                indicatorData.MinorVersion = JSONHelper.GetDataByName<int>(indicator, "minor_ver");
            }

            if (indicator["sub_count"] != null)
            {
                indicatorData.SubCount = JSONHelper.GetDataByName<int>(indicator, "sub_count");
            }

            indicatorData.ArticleUrl = JSONHelper.GetDataByName<string>(indicator, "article_url", JTokenType.String);
            return indicatorData;
        }

        public IndicatorData()
        {
            // This constructor skips EnsureType because the value is fixed.
            this.Type = TYPE_TECH_INDEX;
            // Collections start non-null so the parser can fill test cases by index and append
            // random cases without allocating.
            this.Params = new List<IndicatorParam>();
            this.TestCases = IndicatorData.GetIndicatorDefaultTestCaseList();
            this.RandomCases = new List<IndicatorTestCase>();
        }

        /// <summary>
        /// Validates the code first, so an invalid type throws before any field is set.
        /// </summary>
        public IndicatorData(int type)
        {
            IndicatorData.EnsureType(type);
            this.Type = type;
            this.Params = new List<IndicatorParam>();
            this.TestCases = IndicatorData.GetIndicatorDefaultTestCaseList();
            this.RandomCases = new List<IndicatorTestCase>();
        }

        //转换成JSON，指标上传
        public override JToken ToJSON(int type = 0)
        {
            // Builds the upload payload. The arrays are always written, empty when their lists are
            // null or empty, so the keys are always present.
            JObject ret = new JObject();
            JArray jaParams = new JArray();
            JArray jaTestCases = new JArray();
            JArray jaKeywords = new JArray();

            // 名字描述信息
            ret["name"] = Name;
            ret["description"] = Descriptoin;
            ret["formula"] = Formula;

            // 公式分类及按钮信息
            ret["pattern"] = Pattern;
            // Converted to the symbol form, which the parser accepts back.
            ret["type"] = IndicatorData.GetTypeSymbolName(this.Type);

            // 分享需要花费的积分和Q币
            ret["points"] = Points;
            ret["qcoin"] = QCoin;
            // 已确定函数名；未确定则传空字符串
            ret["function_name"] = this.FunctionName;

            // 指标关键词
            if (Keywords != null && Keywords.Count > 0)
            {
                foreach (string keyword in Keywords) {
                    jaKeywords.Add(keyword);
                }
            }
            ret["keywords"] = jaKeywords;

            // 参数信息
            if (Params != null && Params.Count > 0)
            {
                foreach (IndicatorParam param in Params)
                {
                    jaParams.Add(param.ToJSON(0));
                }
            }
            ret["params"] = jaParams;

            // 测试股票
            if (TestCases != null && TestCases.Count > 0)
            {
                foreach (IndicatorTestCase testCase in TestCases)
                {
                    jaTestCases.Add(testCase.ToJSON());
                }
            }
            ret["test_cases"] = jaTestCases;
            
            // An indicator whose id is 0 is sent without an _id key.
            if (this.IndicatorID != 0)
            {
                ret["_id"] = this.IndicatorID;
            }

            return ret;
        }

        /// <summary>
        /// 比较指标是否相等
        /// </summary>
        /// <param name="obj">需比较的其他对象</param>
        /// <returns>是否相等</returns>
        public override bool Equals(object obj)
        {
            // Requires the exact runtime type, so a subclass instance never equals a base
            // instance.
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            IndicatorData otherIndicatorData = (IndicatorData)obj;

            // 如果指标格式不一致，比较为不一致
            return this.ToString().Equals(otherIndicatorData.ToString());
        }

        /// <summary>
        /// Hashes the same string that Equals compares, which keeps the two consistent.
        /// </summary>
        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }

        public object Clone()
        {
            // Round-trips through ToJSON and the parser. Fields that ToJSON does not write, such
            // as RandomCases, therefore come out as the parser's defaults rather than being
            // copied.
            return IndicatorData.GetIndicatorByIndicatorJSON(ToJSON());
        }

        #region 数据验证及报错信息
        /// <summary>
        /// Each IsXValid pairs with an XInvalidMessage: a null or empty message means valid.
        /// </summary>
        public bool IsNameValid { get { return string.IsNullOrEmpty(this.NameInvalidMessage); } }
        public string NameInvalidMessage { 
            get {
                // Checks in order for a blank name, more than 50 characters, then any character
                // outside the CJK ideographs U+4E00 to U+9FFF, ASCII letters, digits, percent,
                // space, dot and hyphen. For example MA 5% passes, and MA_5 fails on the
                // underscore.
                if (string.IsNullOrWhiteSpace(this.Name))
                {
                    return "指标公式名字不能为空";
                }
                else if (this.Name.Length > 50)
                {
                    return "指标公式名称不能大于50个字符";
                }
                else if (!Regex.IsMatch(this.Name, @"^([\u4e00-\u9fff]|[A-Za-z0-9% \.\-])+$"))
                {
                    return "指标公式名称只能包含中文，数字，字母和“- . % 空格”";
                }
                else
                {
                    return null;
                }
            }
        }

        public bool IsPatternValid { get { return string.IsNullOrEmpty(this.PatternInvalidMessage); } }
        public string PatternInvalidMessage { 
            get {
                // Rejects empty text, more than 50 characters, or unequal counts of [ and ]; for
                // example A[N]] fails the count check.
                if (string.IsNullOrEmpty(this.Pattern))
                {
                    return "指标公式按钮文字不能为空";
                }
                else if (this.Pattern.Length > 50)
                {
                    return "指标公式按钮文字不能大于50个字符";
                }
                else if (this.Pattern.Where(x => x == '[').Count() != this.Pattern.Where(x => x == ']').Count())
                {
                    return "指标公式按钮文字中\"[\"和\"]\"的个数不匹配";
                }
                else
                {
                    // Each lazy match is one [name] segment. The name between the brackets must
                    // equal some param Name exactly, case included, and the first unknown name is
                    // reported.
                    Regex re = new Regex(@"\[[\s\S]+?\]", RegexOptions.IgnoreCase);
                    Match ma = re.Match(this.Pattern);
                    List<string> paternParamNameList = new List<string>();
                    while (ma.Success)
                    {
                        string paramName = ma.Value.Substring(1, ma.Value.Length - 2);
                        // 如果Params为空或者没有该参数
                        if (this.Params == null || this.Params.Count == 0) {
                            return "指标按钮文字中包含未识别参数: " + paramName;
                        }
                        bool isNameDefined = false;
                        foreach (IndicatorParam param in this.Params) {
                            if (param.Name != null && param.Name.Equals(paramName))
                            {
                                isNameDefined = true;
                                break;
                            }
                        }
                        if (isNameDefined == false) {
                            return "指标按钮文字中包含未识别参数: " + paramName;
                        }
                        paternParamNameList.Add(paramName);
                        ma = ma.NextMatch();
                    }
                    // Every param must appear. With params N1 and N2, the pattern Cross [N1]
                    // yields one match, and since 1 is less than 2 the add-all message is
                    // returned; Cross [N1] [N2] passes.
                    if (this.Params != null && this.Params.Count > paternParamNameList.Count)
                    {
                        return "请将所有参数添加到按钮文字中";
                    }
                    return null;
                }
            }

        }

        public bool IsFunctionNameValid { get { return string.IsNullOrEmpty(this.FunctionNameInvalidMessage); } }
        public string FunctionNameInvalidMessage {
            get {
                // Checks in order for a blank name, more than 20 characters, anything other than
                // ASCII letters and digits, then a leading digit. For example ma5 passes, ma_5
                // fails the character check, and 5ma fails the last one.
                if (string.IsNullOrWhiteSpace(this.FunctionName))
                {
                    return "指标公式函数名不能为空";
                }
                else if (this.FunctionName.Length > 20)
                {
                    return "指标参数函数名不能大于20个字符";
                }
                else if (!Regex.IsMatch(this.FunctionName, @"^[0-9A-Za-z]+$"))
                {
                    return "指标公式函数名只能包含字母和数字";
                }
                else if (Regex.IsMatch(this.FunctionName, @"^\d"))
                {
                    return "指标公式函数名不能以数字开头";
                }
                else
                {
                    return null;
                }
            }
        }

        public bool IsParamsVaild { get { return string.IsNullOrEmpty(this.ParamsInvaildMessage); } }
        public string ParamsInvaildMessage {
            get
            {
                // Returns the first parameter's own message; a null or empty list is valid.
                if (this.Params != null && this.Params.Count > 0)
                {
                    string paramsInvalidMessage;
                    foreach (IndicatorParam param in this.Params)
                    {
                        paramsInvalidMessage = param.InvalidMessage;
                        if (!string.IsNullOrEmpty(paramsInvalidMessage))
                        {
                            return paramsInvalidMessage;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Stops at the first failing check, so fixing one problem can reveal the next. Test cases
        /// are not included here and are checked by TestCaseInvalidMessage.
        /// </summary>
        public bool IsValid { get { return string.IsNullOrEmpty(this.InvalidMessage); } }   //是否合法
        public string InvalidMessage {
            get {
                // 错误优先级：名字》按钮》函数名》参数》公式
                string nameInvalidMessage = this.NameInvalidMessage;
                if (!string.IsNullOrEmpty(nameInvalidMessage))
                {
                    return nameInvalidMessage;
                }

                string patternInvalidMessage = this.PatternInvalidMessage;
                if (!string.IsNullOrEmpty(patternInvalidMessage))
                {
                    return patternInvalidMessage;
                }

                string functionNamInvalidMessage = this.FunctionNameInvalidMessage;
                if (!string.IsNullOrEmpty(functionNamInvalidMessage))
                {
                    return functionNamInvalidMessage;
                }

                string paramsInvalidMessage = this.ParamsInvaildMessage;
                if (!string.IsNullOrEmpty(paramsInvalidMessage))
                {
                    return paramsInvalidMessage;
                }
                // Formula is checked only for emptiness, and only after all other fields pass.
                if (string.IsNullOrEmpty(this.Formula))
                {
                    return "公式不能为空";
                }

                return null;
            }
        }

        public bool IsTestCaseValid { get { return string.IsNullOrEmpty(this.TestCaseInvalidMessage); } }
        public string TestCaseInvalidMessage
        {
            get {
                // Any case with an empty Symbol fails, whatever its position. TestCases must be
                // non-null, which both constructors ensure.
                foreach (IndicatorTestCase testCase in this.TestCases)
                {
                    if (string.IsNullOrEmpty(testCase.Symbol))
                    {
                        return "请在“快速测试”中选择3只测试股票";
                    }
                }
                return null;
            }
        }
        #endregion
    }

    // 指标发布参数
    class IndicatorPublishParams
    {
        /// <summary>
        /// Body for a publish request: Access starts as PRIVATE, and the versions default to 1 and
        /// 0.
        /// </summary>
        public string Access = "PRIVATE";
        public string Name = "";
        public string Description = "";
        public string Type = "";
        public int MajorVersion = 1;
        public int MinorVersion;
        public int QCoin;
        public int Points;
        public List<IndicatorTestCase> TestCases;
        public JObject ToJSON()
        {
            JObject ret = new JObject
            {
                { "access", Access },
                { "name", Name },
                { "description", Description },
                { "type", Type },
                { "major_ver", MajorVersion },
                { "minor_ver", MinorVersion },
                { "qcoin", QCoin },
                { "points", Points }
            };

            // Unlike IndicatorData.ToJSON, test_cases is omitted entirely when the list is null,
            // while an empty list still sends an empty array.
            if (TestCases != null)
            {
                JArray ja = new JArray();
                foreach (IndicatorTestCase testCase in TestCases)
                {
                    ja.Add(testCase.ToJSON());
                }
                ret["test_cases"] = ja;
            }

            return ret;
        }
    }

}
