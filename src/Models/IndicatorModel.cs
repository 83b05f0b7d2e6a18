/*
 * Calls the indicator service through ResourceManager and turns its JSON replies into the item
 * types declared below. Most public methods send a request under the "indicator" group with a
 * method name, and in the reply callback map the data into lists, IDs or IndicatorData before
 * handing it to successCallback. Request failures are passed on to errorCallback. The two
 * test-submission methods return a test ID, which GetTestResultByTestID later turns into signal
 * strings or a combined error message. PublishIndicator chains SaveIndicator and the private
 * publish call when the indicator has no ID yet.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using quant.Utils.ResourceManager;
using System;
using System.Collections.Generic;
using System.Linq;
using quant.Utils;

namespace quant.Models {
    /// <summary>
    /// Stateless set of static request helpers. Every result is delivered asynchronously through
    /// the callbacks rather than returned, so callers must not expect data when a method returns.
    /// </summary>
    class IndicatorModel {
        /// <summary>
        /// Sends paramsJSON through "as JObject", so a token that is not an object is sent as null
        /// parameters. The reply must be a JArray of objects or the casts below throw. Items are
        /// built as non-theme entries.
        /// </summary>
        public static void GetMarketIndicators(JToken paramsJSON, Action<List<PublishedIndicatorItem>> successCallback, Action<string> errorCallback) {
            ResourceManager.RequestWithCache("indicator", "getLeaderboard", paramsJSON as JObject, (JToken data) => {
                List<PublishedIndicatorItem> result = new List<PublishedIndicatorItem>();
                foreach (JToken jt in (JArray)data) {
                    // HACK: 服务器有问题，此API返回的指标不包含publish_state, 但是可以认为此处是AUDITED
                    jt["publish_state"] = "AUDITED";
                    result.Add(GetPublishedIndicatorItemByJObject((JObject)jt,false));
                }
                successCallback?.Invoke(result);
            }, (errorMessage) => {
                errorCallback?.Invoke(errorMessage);
            });
        }
        /// <summary>
        /// withoutCache is inverted into the first trailing flag of Request: the default false
        /// sends true, and withoutCache = true sends false. The cached listing calls instead use
        /// RequestWithCache without that choice.
        /// </summary>
        public static void GetMySubscribedIndicators(Action<List<PublishedIndicatorItem>> successCallback, Action<string> errorCallback, bool withoutCache = false) {
            ResourceManager.Request("indicator", "getMyPurchasedIndicators", null,(JToken data) => {
                List<PublishedIndicatorItem> result = new List<PublishedIndicatorItem>();
                // Items with no buy_time get DateTime.MinValue from the JObject constructor, so
                // the ascending sort places them before every dated purchase.
                foreach (JToken jt in (JArray)data) {
                    // HACK: 服务器有问题，此API返回的指标不包含publish_state, 但是可以认为此处是AUDITED
                    jt["publish_state"] = "AUDITED";
                    result.Add(GetPublishedIndicatorItemByJObject((JObject)jt,false));
                }
                // 按时间排序
                result.Sort((a, b) => { return a.BuyTime.CompareTo(b.BuyTime); });
                successCallback?.Invoke(result);
            }, (errorMessage) => {
                errorCallback?.Invoke(errorMessage);
            }, !withoutCache, false);
        }

        /// <summary>
        /// Same flow as GetMySubscribedIndicators, but items are built with isTheme true, so their
        /// Image is replaced by the fixed theme icon whatever the reply contains.
        /// </summary>
        public static void GetMySubscribedThemeIndicators(Action<List<PublishedIndicatorItem>> successCallback, Action<string> errorCallback, bool withoutCache = false) {
            ResourceManager.Request("indicator", "getMyPurchasedThemeIndicators", null, (JToken data) => {
                List<PublishedIndicatorItem> result = new List<PublishedIndicatorItem>();
                foreach (JToken jt in (JArray)data) {
                    // HACK: 服务器有问题，此API返回的指标不包含publish_state, 但是可以认为此处是AUDITED
                    jt["publish_state"] = "AUDITED";
                    result.Add(GetPublishedIndicatorItemByJObject((JObject)jt,true));
                }
                // 按时间排序
                result.Sort((a, b) => { return a.BuyTime.CompareTo(b.BuyTime); });
                successCallback?.Invoke(result);
            }, (errorMessage) => {
                errorCallback?.Invoke(errorMessage);
            }, !withoutCache, false);
        }
        /// <summary>
        /// The reply is an object whose "published" array holds the current user's own indicators.
        /// Author name, avatar and VIP level come from the local User instance, not from the reply.
        /// </summary>
        public static void GetMyPublishedIndicators(Action<List<PublishedIndicatorItem>> successCallback, Action<string> errorCallback) {
            ResourceManager.RequestWithCache("indicator", "getMyPublishedIndicators", null, (JToken data) => {
                List<PublishedIndicatorItem> result = new List<PublishedIndicatorItem>();
                JArray published = (JArray)data["published"];
                User user = User.GetInstance();
                foreach (JToken jt in published) {
                    // Uses the positional constructor with isOwner true. That constructor leaves
                    // BuyTime unset, so the sort below compares values that were never read from
                    // the reply.
                    result.Add(GetMyPublishedIndicatorItemByJObject((JObject)jt,user));
                }
                // 按时间排序
                result.Sort((a, b) => { return a.BuyTime.CompareTo(b.BuyTime); });
                successCallback?.Invoke(result);
            }, (errorMessage) => {
                errorCallback?.Invoke(errorMessage);
            });
        }
        /// <summary>
        /// Reads the "saved" array of the reply object. A missing array or a missing field in any
        /// entry throws inside the reply callback, and that exception does not go to errorCallback
        /// here.
        /// </summary>
        public static void GetMySavedIndicators(Action<List<SavedIndicatorItem>> successCallback, Action<string> errorCallback) {
            ResourceManager.RequestWithCache("indicator", "getMySavedIndicators", null, (JToken data) => {
                List<SavedIndicatorItem> result = new List<SavedIndicatorItem>();
                JArray saved = (JArray)data["saved"];
                foreach (JToken jt in saved) {
                    result.Add(SavedIndicatorItem.GetObjectByJSON(jt));
                }
                successCallback?.Invoke(result);
            }, (errorMessage) => {
                errorCallback?.Invoke(errorMessage);
            });
        }
        /// <summary>
        /// Builds a two-level tree: each reply entry is a category group, and its "funcs" array
        /// becomes the child functions. Because ToString and the int cast are called directly, any
        /// missing field throws.
        /// </summary>
        public static void GetAllIndicatorFunctions(Action<List<IndicatorFunctionGroup>> successCallback, Action<string> errorCallback) {
            ResourceManager.RequestWithCache("indicator", "getIndicatorFunctions", null, (JToken funcs) => {
                JArray jt = (JArray)funcs;
                List<IndicatorFunctionGroup> result = new List<IndicatorFunctionGroup>();

                foreach (JToken func in jt) {
                    JArray childFuncs = (JArray)func["funcs"];

                    // childFunctions is created before the inner loop so that each child can be
                    // added to it and can link back through FunctionGroup.
                    IndicatorFunctionGroup ifg = new IndicatorFunctionGroup {
                        Category = func["category"].ToString(),
                        Sort = (int)func["sort"],
                        CategoryName = func["cat_name"].ToString(),
                        childFunctions = new List<IndicatorFunction>()
                    };
                    foreach (JToken childFunc in childFuncs) {
                        // FunctionGroup points back at the enclosing group, so a function picked
                        // from a flat list can still find its category.
                        ifg.childFunctions.Add(new IndicatorFunction {
                            Category = childFunc["category"].ToString(),
                            Description = childFunc["description"].ToString(),
                            ID = childFunc["id"].ToString(),
                            FunctionName = childFunc["func_name"].ToString(),
                            UpdatedTime = childFunc["updated_at"].ToString(),
                            Name = childFunc["name"].ToString(),
                            FunctionGroup = ifg
                        });
                    }
                    result.Add(ifg);
                }

                successCallback?.Invoke(result);
            }, errorCallback);
        }
        /// <summary>
        /// Validation runs in this order, and the first failure goes to errorCallback with a
        /// message and no request: no usable active test case, then no stock symbol, then neither a
        /// formula nor a saved indicator ID.
        /// </summary>
        public static void SubmitIndicatorTest(IndicatorData indicator, List<double> pas, Action<string> successCallback, Action<string> errorCallback) {
            JObject param = new JObject();
            // Count < ActiveTestCase+1 rejects an index past the end. For example, with 2 test
            // cases and ActiveTestCase 2, 2 < 3 fails. A null TestCases list is caught first by
            // the short-circuit.
            if (indicator.TestCases == null || indicator.TestCases.Count < indicator.ActiveTestCase+1) {
                errorCallback?.Invoke("未选择测试用例");
                return;
            }
            if (string.IsNullOrEmpty(indicator.TestCases[indicator.ActiveTestCase].Symbol)) {
                errorCallback?.Invoke("未选择测试股票");
                return;
            }
            // An empty formula is allowed when IndicatorID is non-zero, because the server can
            // then load the saved indicator by ID instead.
            if (string.IsNullOrEmpty(indicator.Formula) && indicator.IndicatorID==0) {
                errorCallback?.Invoke("公式不能为空");
                return;
            }
            IndicatorTestCase tc = indicator.TestCases[indicator.ActiveTestCase];
            param["symbol"] = tc.Symbol;
            param["start_time"] = tc.StartTime;
            param["end_time"] = tc.EndTime;

            JObject indi = new JObject();
            JArray paramsJSON = new JArray();
            JArray args = new JArray();

            indi["formula"] = indicator.Formula;
            // Each parameter slot takes the override from pas unless it is NaN or pas is null,
            // otherwise the parameter's default. For example, with three params and pas = [NaN, 5,
            // NaN], args becomes [default0, 5, default2]. The index is shared with pas, so pas is
            // read by parameter position.
            for (int i = 0, l = indicator.Params.Count; i < l; i++) {
                IndicatorParam p = indicator.Params[i];
                if (pas != null && !double.IsNaN(pas[i])) {
                    args.Add(pas[i]);
                } else {
                    args.Add(p.DefaultValue);
                }
                paramsJSON.Add(p.ToJSON());
            }
            indi["params"] = paramsJSON;
            // The full formula and parameter definitions are sent only when a formula is present.
            // Otherwise only the indicator ID is sent, and the params built above are discarded.
            // args is sent in both cases.
            if (!string.IsNullOrEmpty(indicator.Formula)) {
                param["indicator"] = indi;
            } else {
                param["indicator"] = new JObject() { { "indicator_id", indicator.IndicatorID } };
            }
            param["args"] = args;

            // On success only the "test_id" string is handed back. The test output is fetched
            // separately with GetTestResultByTestID.
            ResourceManager.Request("indicator", "testIndicator", param, (JToken data) => {
                successCallback?.Invoke(data["test_id"].ToString());
            }, errorCallback, false, false);
        }


        /// <summary>
        /// Same request as SubmitIndicatorTest, but with an explicit test case instead of
        /// indicator.TestCases and ActiveTestCase, so the indicator's own test-case list is not
        /// checked or read.
        /// </summary>
        public static void SubmitIndicatorTestWithTestCase(IndicatorData indicator,IndicatorTestCase testCase, List<double> pas, Action<string> successCallback, Action<string> errorCallback) {
            JObject param = new JObject();
            if (testCase == null) {
                errorCallback?.Invoke("未选择测试用例");
                return;
            }
            if (string.IsNullOrEmpty(testCase.Symbol)) {
                errorCallback?.Invoke("未选择测试股票");
                return;
            }
            if (string.IsNullOrEmpty(indicator.Formula) && indicator.IndicatorID == 0) {
                errorCallback?.Invoke("公式不能为空");
                return;
            }
            param["symbol"] = testCase.Symbol;
            param["start_time"] = testCase.StartTime;
            param["end_time"] = testCase.EndTime;

            JObject indi = new JObject();
            JArray paramsJSON = new JArray();
            JArray args = new JArray();

            indi["formula"] = indicator.Formula;
            for (int i = 0, l = indicator.Params.Count; i < l; i++) {
                IndicatorParam p = indicator.Params[i];
                if (pas != null && !double.IsNaN(pas[i])) {
                    args.Add(pas[i]);
                } else {
                    args.Add(p.DefaultValue);
                }
                paramsJSON.Add(p.ToJSON());
            }
            indi["params"] = paramsJSON;
            if (!string.IsNullOrEmpty(indicator.Formula)) {
                param["indicator"] = indi;
            } else {
                param["indicator"] = new JObject() { { "indicator_id", indicator.IndicatorID } };
            }
            param["args"] = args;

            ResourceManager.Request("indicator", "testIndicator", param, (JToken data) => {
                successCallback?.Invoke(data["test_id"].ToString());
            }, errorCallback, false, false);
        }

        /// <summary>
        /// Fetches the outcome of a test ID. A "result.ok" of true yields the "signals" array as
        /// strings. A false flag builds one error message from the "errors" entries.
        /// </summary>
        public static void GetTestResultByTestID(string testID, Action<List<string>> successCallback, Action<string> errorCallback) {
            ResourceManager.Request("indicator", "getTestResult", new JObject() { { "test_id", testID } }, (JToken data) => {
                JToken result = data["result"];
                // The "errormsg" check reports a fixed message but does not return, so the result
                // checks below still run on the same reply.
                if (data["errormsg"] != null) {
                    errorCallback?.Invoke("计算出错，一般可能是某些参数设置为0，并且错误地进行了除法操作导致。");
                }
                // When "result" or its "ok" flag is absent, this branch invokes no callback at
                // all.
                if (result != null && result["ok"] != null) {
                    if ((bool)data["result"]["ok"]) {
                        // The try covers both reading the signals and the successCallback call
                        // itself, so an exception thrown inside the caller's callback also reaches
                        // errorCallback, as e.ToString().
                        try {
                            if (successCallback != null) {
                                List<string> points = new List<string>();
                                foreach (JToken jt in (JArray)result["signals"]) {
                                    points.Add(jt.ToString());
                                }
                                successCallback(points);
                            }
                        } catch (Exception e) {
                            errorCallback?.Invoke(e.ToString());
                        }
                    } else if (errorCallback != null) {
                        // The errors array is only read when errorCallback is set, since its sole
                        // use is the message text.
                        JArray errors = (JArray)result["errors"];
                        string errStr = string.Empty;
                        foreach (JObject err in errors) {
                            // Only SyntaxError, ReferenceError and ArgumentsMismatch add text. Any
                            // other error type is skipped, so a reply made only of unknown types
                            // gives an empty message.
                            switch (err["type"].ToString()) {
                                case "SyntaxError":
                                    errStr += "语法错误(第" + err["line"].ToString() + "行): " + err["msg"].ToString() + "\n";
                                    break;
                                case "ReferenceError":
                                    errStr += "引用错误(第" + err["line"].ToString() + "行): 引用的" + err["symbol"].ToString() + "不存在\n";
                                    break;
                                case "ArgumentsMismatch":
                                    errStr += "参数个数不匹配\n";
                                    break;
                            }
                        }
                        // Each entry ends with "\n", and this drops the last one. The English
                        // fragments from the parser messages are then replaced with Chinese words.
                        // An empty errStr skips this and is still passed to errorCallback as "".
                        if (errStr.Length > 1) {
                            errStr = errStr.Substring(0, errStr.Length - 1);
                            errStr = errStr.Replace(" missing ", " 缺少 ");
                            errStr = errStr.Replace(" at ", " 在 ");
                            errStr = errStr.Replace("<EOF>", "末尾");
                        }
                        errorCallback(errStr);
                    }
                }
            }, errorCallback, false, false);
        }

        /// <summary>
        /// Changes the caller's indicator in place: a published indicator has its ID reset to 0
        /// before saving, and the object keeps that 0 after the call.
        /// </summary>
        public static void SaveIndicator(IndicatorData indicator, Action<int> successCallback, Action<string> errorCallback) {
            // 保存已经发布的指标会新创建一个指标
            if (indicator.IsPublished) {
                indicator.IndicatorID = 0;
            }
            // Assumes indicator.ToJSON returns a JObject, otherwise the cast throws before any
            // request is made.
            ResourceManager.Request("indicator", "saveIndicator", (JObject)indicator.ToJSON(), (JToken data) => {
                if (successCallback != null) {
                    int indicatorId = 0;
                    // HACK: 两种情况，保存和更新
                    if (data["_id"] != null) {
                        // "_id" is checked before "id". If neither field is present,
                        // successCallback still fires, with 0.
                        indicatorId = (int)data["_id"];
                    } else if (data["id"] != null) {
                        indicatorId = (int)data["id"];
                    }
                    successCallback(indicatorId);
                }
            }, errorCallback, false, false);
        }

        /// <summary>
        /// Sends the full indicator JSON plus "indicator_id", which overwrites any indicator_id the
        /// serialized form may already hold.
        /// </summary>
        public static void UpdatePublishedIndicator(IndicatorData indicator, Action successCallback, Action<string> errorCallback) {
            JObject param = (JObject)indicator.ToJSON();
            param["indicator_id"] = indicator.IndicatorID;
            ResourceManager.Request("indicator", "updatePublishedIndicator", param, (JToken data) => {
                successCallback?.Invoke();
            }, (error) => {
                errorCallback?.Invoke(error);
            },false,false);
        }

        public static void RemoveIndicatorById(int indicatorId, Action successCallback, Action<string> errorCallback) {
            ResourceManager.Request("indicator", "removeIndicatorById", new JObject() { { "indicator_id", indicatorId } }, (JToken data) => {
                successCallback?.Invoke();
            }, errorCallback, false, false);
        }

        /// <summary>
        /// An unsaved indicator (ID 0) is saved first. The returned ID is stored on the indicator
        /// before publishing, so a later publish or update reuses it. If the save fails,
        /// errorCallback fires and publishing is not attempted.
        /// </summary>
        public static void PublishIndicator(IndicatorData indicator, IndicatorPublishParams ipps, Action successCallback, Action<string> errorCallback) {
            // HACK: 保存并发布
            if (indicator.IndicatorID == 0) {
                SaveIndicator(indicator, (int id) => {
                    indicator.IndicatorID = id;
                    PublishIndicatorById(id, ipps, successCallback, errorCallback);
                }, errorCallback);
            } else {
                PublishIndicatorById(indicator.IndicatorID, ipps, successCallback, errorCallback);
            }
        }

        /// <summary>
        /// Builds the same payload as PublishIndicatorById, the publish parameters plus
        /// indicator_id, but calls the market submission method instead.
        /// </summary>
        public static void SubmitToStore(int indicatorId, IndicatorPublishParams ipps, Action successCallback, Action<string> errorCallback = null) {
            JObject param = ipps.ToJSON();
            param["indicator_id"] = indicatorId;
            ResourceManager.Request("indicator", "submitIndicatorToMarket", param, (JToken data) => {
                successCallback?.Invoke();
            }, (error) => {
                errorCallback?.Invoke(error);
            }, false,false);
        }

        /// <summary>
        /// type is sent as the "currency" field of the purchase request.
        /// </summary>
        public static void PurchaseIndicatorById(int indicatorId,string type, Action successCallback, Action<string> errorCallback) {
            ResourceManager.Request("indicator", "purchaseIndicator", new JObject() { { "currency",type },{ "indicator_id", indicatorId } }, (JToken data) => {
                successCallback?.Invoke();
            }, errorCallback, false,false);
        }

        /// <summary>
        /// Parses the reply with IndicatorData.GetIndicatorByIndicatorJSON. GetSavedIndicatorById
        /// does the same through a different service method.
        /// </summary>
        public static void GetPublishedIndicatorById(string id, Action<IndicatorData> successCallback, Action<string> errorCallback) {
            ResourceManager.Request("indicator", "getIndicatorInfoById", new JObject() { { "indicator_id", id } }, (JToken data) => {            
                successCallback?.Invoke(IndicatorData.GetIndicatorByIndicatorJSON(data));
            }, errorCallback,false,false);
        }

        public static void GetSavedIndicatorById(string id, Action<IndicatorData> successCallback, Action<string> errorCallback) {
            ResourceManager.Request("indicator", "getIndicatorRuleById", new JObject() { { "indicator_id", id } }, (JToken data) => {
                successCallback?.Invoke(IndicatorData.GetIndicatorByIndicatorJSON(data));
            }, errorCallback,false,false);
        }

        /// <summary>
        /// isEnabled only chooses between the two service method names. The payload is the same
        /// either way.
        /// </summary>
        public static void EnableIndicator(string id,bool isEnabled,Action successCallback,Action<string> errorCallback) {
            ResourceManager.Request("indicator", isEnabled?"enableIndicator":"disableIndicator", new JObject() { {"indicator_id", id } }, (JToken data) => {
                successCallback?.Invoke();
            }, errorCallback,false,false);
        }

        /// <summary>
        /// Thin wrapper kept so that every listing method builds items the same way from one
        /// JObject.
        /// </summary>
        private static PublishedIndicatorItem GetPublishedIndicatorItemByJObject(JObject jt, bool isTheme) {
            return new PublishedIndicatorItem(jt, isTheme);
        }
        /// <summary>
        /// Unlike the JObject constructor, this path reads "_id", "name", "major_ver" and
        /// "minor_ver" directly, so a missing field throws. Points is fixed at 0, isTheme at false
        /// and isOwner at true.
        /// </summary>
        private static PublishedIndicatorItem GetMyPublishedIndicatorItemByJObject(JObject jt,User user) {

            return new PublishedIndicatorItem(
                jt["_id"].ToString(),
                jt["name"].ToString(),
                user.Nickname,
                user.Avatar,
                jt["major_ver"].ToString() + "." + jt["minor_ver"].ToString(),
                IndicatorData.GetStateByName(jt["state"]?.ToString()),
                IndicatorData.GetStoreStateByName(jt["publish_state"]?.ToString()),
                true,
                false,
                JSONHelper.GetDataByName<int>(jt,"qcoin",JTokenType.Integer),
                0,
                user.VipLevel
            );
        }

        /// <summary>
        /// Sends the publish parameters with indicator_id added. It is reached only through
        /// PublishIndicator, after an ID is known.
        /// </summary>
        private static void PublishIndicatorById(int id,IndicatorPublishParams ipps,Action successCallback, Action<string> errorCallback) {            
            JObject param = ipps.ToJSON();
            param["indicator_id"] = id;

            ResourceManager.Request("indicator", "publishIndicator", param, (JToken data) => {
                successCallback?.Invoke();
            },errorCallback,false,false);
        }
    }

    /// <summary>
    /// One row in the market, subscription or "my published" lists. It is filled either from a
    /// server JObject or positionally from already-known values.
    /// </summary>
    class PublishedIndicatorItem:JSONData {
        public string Id;
        public string Image;
        public int VipLevel;
        public string IndicatorName;
        public string UserName;
        public string Version;
        public IndicatorState State;
        public IndicatorState StoreState;
        public int QCoin;
        public int Points;
        public bool IsPurchased;
        public bool IsOwner;
        public bool IsTheme;
        /// <summary>
        /// Nullable so that a reply without an "enabled" field can be told apart from an explicit
        /// false.
        /// </summary>
        public bool? Enabled;
        /// <summary>
        /// DateTime.MinValue marks "no purchase time" and sorts first in the list methods above.
        /// </summary>
        public DateTime BuyTime;

        /// <summary>
        /// Positional form used for the current user's own published indicators. IsPurchased,
        /// Enabled and BuyTime are not set here, so they keep their defaults.
        /// </summary>
        public PublishedIndicatorItem(
            string id,
            string indicatorName,
            string userName,
            string image,
            string version,
            IndicatorState state,
            IndicatorState storeState,
            bool isOwner,
            bool isTheme,
            int qcoin,
            int points,
            int vipLevel
            ) {
            Id = id;
            IndicatorName = indicatorName;
            UserName = userName;
            // Theme indicators always show the fixed theme icon, and the image argument is
            // ignored.
            Image = isTheme ? "http://img.indicator-hub.example/theme-indicator-icon.jpg" : image;
            Version = version;
            State = state;
            StoreState = storeState;
            IsOwner = isOwner;
            IsTheme = isTheme;
            QCoin = qcoin;
            Points = points;
            VipLevel = vipLevel;
        }

        /// <summary>
        /// Reads fields through JSONHelper, so most can be absent. Only "quant_mode", "state",
        /// "publish_state" and the version fields are read directly, each handling null in its own
        /// way.
        /// </summary>
        public PublishedIndicatorItem(JObject jo, bool isTheme) {
            IsTheme = isTheme;
            Id = JSONHelper.GetDataByName<string>(jo, "_id", JTokenType.None);
            Image = isTheme ? "http://img.indicator-hub.example/theme-indicator-icon.jpg" : JSONHelper.GetDataByName<string>(jo, "headimgurl", JTokenType.None);
            // The VIP level is derived from "quant_mode" by User, not read as a number from the
            // reply.
            VipLevel = User.GetVipLevelFromQuantMode(jo["quant_mode"]);
            IndicatorName = JSONHelper.GetDataByName<string>(jo, "name", JTokenType.None);
            UserName = JSONHelper.GetDataByName<string>(jo, "nickname", JTokenType.None);
            // Missing parts fall back separately. For example, major_ver 2 with no minor_ver gives
            // "2.0", and neither field gives "1.0".
            Version = (jo["major_ver"] != null ? jo["major_ver"].ToString() : "1") + "." + (jo["minor_ver"] != null ? jo["minor_ver"].ToString() : "0");
            State = IndicatorData.GetStateByName(jo["state"]?.ToString());
            StoreState = IndicatorData.GetStoreStateByName(jo["publish_state"]?.ToString());
            QCoin = JSONHelper.GetDataByName<int>(jo, "qcoin", JTokenType.Integer);
            Points = JSONHelper.GetDataByName<int>(jo, "points", JTokenType.Integer);
            IsPurchased = JSONHelper.GetDataByName<bool>(jo, "purchased", JTokenType.None);
            // Ownership is decided by comparing the reply's "user_id" with the logged-in user's
            // ID.
            IsOwner = JSONHelper.GetDataByName<int>(jo, "user_id", JTokenType.None) == User.GetInstance().UserId;
            Enabled = JSONHelper.GetDataByName<bool?>(jo, "enabled", JTokenType.Boolean);
            BuyTime = jo["buy_time"] == null ? DateTime.MinValue : DateTimeHelper.ConvertISOStringToDateTime(jo["buy_time"].ToString());
        }

        /// <summary>
        /// The type argument is ignored. Points, VipLevel and IsTheme are not written, and both
        /// states are written by enum name.
        /// </summary>
        public override JToken ToJSON(int type = 0) {
            JObject jo = new JObject {
                ["id"] = Id,
                ["name"] = IndicatorName,
                ["image"] = Image,
                ["nickname"] = UserName,
                ["version"] = Version,
                ["state"] = State.ToString(),
                ["store_state"] = StoreState.ToString(),
                ["qcoin"] = QCoin,
                ["purchased"] = IsPurchased,
                ["is_owner"] = IsOwner,
                ["enabled"] = Enabled,
                ["buy_time"] = BuyTime
            };

            return jo;
        }
    }

    /// <summary>
    /// Light list entry for a user's saved, unpublished indicator. It is built from JSON through
    /// GetObjectByJSON or directly through the four-value constructor.
    /// </summary>
    class SavedIndicatorItem
    {
        public string Id;
        public string Name;
        public DateTime Time;
        public bool IsLimited;
        /// <summary>
        /// Id, name and time (updated_at) are read. IsLimited stays false, and a missing field throws.
        /// </summary>
        public static SavedIndicatorItem GetObjectByJSON(JToken jt) {
            return new SavedIndicatorItem {
                Id = jt["_id"].ToString(),
                Name = jt["name"].ToString(),
                Time = DateTimeHelper.ConvertISOStringToDateTime(jt["updated_at"].ToString()),
            };
        }

        public SavedIndicatorItem() { }
        /// <summary>
        /// The only path that sets IsLimited. GetObjectByJSON never does.
        /// </summary>
        public SavedIndicatorItem(string id,string name,DateTime time,bool isLimited) {
            Id = id;
            Name = name;
            Time = time;
            IsLimited = isLimited;
        }
    }
}
