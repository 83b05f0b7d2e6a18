/*
 * Loads indicator function groups from embedded JSON resources and from backend requests, keeps
 * them in static lists, and looks up single indicators by id. Each group getter returns a Promise.
 * It resolves at once with its cached list, or builds the list on first use. Every build goes
 * through CreateIndicatorGroupsByJSON, which also registers each parsed function in indicatorById.
 * GetIndicatorById depends on that side effect: it loads all groups before it falls back to a
 * backend request. MarkIndicatorsToBeRefreshed empties every cache, so the next call to any getter
 * rebuilds from the start.
 */
using Newtonsoft.Json.Linq;
using quant.Models.StaticFiles.Indicator;
using quant.Utils;
using quant.Utils.ResourceManager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace quant.Models
{
    static class IndicatorLib
    {
        /// <summary>
        /// Maps an indicator ID to the last function parsed with that ID. Only
        /// GetIndicatorFunctionByJSON fills it, and MarkIndicatorsToBeRefreshed replaces it as a
        /// whole.
        /// </summary>
        private static Dictionary<string, IndicatorFunction> indicatorById;

        /// <summary>
        /// Cached group lists: null means not loaded yet or cleared by MarkIndicatorsToBeRefreshed.
        /// Once a getter fills its list, it resolves with that same list object until the next
        /// reset.
        /// </summary>
        private static List<IndicatorFunctionGroup> systemStoplossGroups;

        private static List<IndicatorFunctionGroup> systemIndicatorGroups;

        private static List<IndicatorFunctionGroup> userIndicatorGroups;

        private static List<IndicatorFunctionGroup> purchasedIndicatorGroups;

        private static List<IndicatorFunctionGroup> savedIndicatorGroups;

        /// <summary>
        /// One lock per cached list; each lock wraps only the assignment of its own list.
        /// </summary>
        private static object systemStoplossGroupsLock = new object();

        private static object systemIndicatorGroupsLock = new object();

        private static object userIndicatorGroupsLock = new object();

        private static object purchasedIndicatorGroupsLock = new object();

        private static object savedIndicatorGroupsLock = new object();

        static IndicatorLib()
        {
            indicatorById = new Dictionary<string, IndicatorFunction>();
            // Sets every cache to its empty state and calls RemoveCache for the two user indicator
            // requests, before any getter has run.
            MarkIndicatorsToBeRefreshed();
        }

        /// <summary>
        /// Parses the embedded stoploss JSON on first use and resolves with the same cached list
        /// afterwards. The resource string must be a JSON array of groups in the shape
        /// CreateIndicatorGroupsByJSON reads.
        /// </summary>
        public static Utils.Promise<List<IndicatorFunctionGroup>, string> GetSystemStoplossGroups()
        {
            return new Utils.Promise<List<IndicatorFunctionGroup>, string>((resolve, reject) => {
                if (systemStoplossGroups == null)
                {
                    lock (systemStoplossGroupsLock)
                    {
                        systemStoplossGroups = CreateIndicatorGroupsByJSON(JArray.Parse(SystemStoplossResource.SystemStoplossString));
                    }
                }
                resolve(systemStoplossGroups);
            });
        }

        /// <summary>
        /// Same lazy pattern as GetSystemStoplossGroups, applied to the embedded system indicator
        /// JSON.
        /// </summary>
        public static Utils.Promise<List<IndicatorFunctionGroup>, string> GetSystemIndicatorGroups()
        {
            return new Utils.Promise<List<IndicatorFunctionGroup>, string>((resolve, reject) => {
                if (systemIndicatorGroups == null)
                {
                    lock (systemIndicatorGroupsLock)
                    {
                        systemIndicatorGroups = CreateIndicatorGroupsByJSON(JArray.Parse(SystemIndicatorsResource.SystemIndicatorsString));
                    }
                }
                resolve(systemIndicatorGroups);
            });
        }

        /// <summary>
        /// With isLimited true, resolves with the purchased groups followed by the saved groups,
        /// built once and cached in userIndicatorGroups. With false, it returns
        /// GetPurchasedIndicatorGroups directly and leaves userIndicatorGroups untouched.
        /// GetIndicatorById passes true, so saved indicators are registered in indicatorById as
        /// well.
        /// </summary>
        public static Utils.Promise<List<IndicatorFunctionGroup>, string> GetUserIndicatorGroups(bool isLimited = false)
        {
            if (isLimited)
            {
                return new Utils.Promise<List<IndicatorFunctionGroup>, string>((resolve, reject) => {
                    if (userIndicatorGroups != null)
                    {
                        resolve(userIndicatorGroups);
                        return;
                    }

                    Utils.Promise<List<IndicatorFunctionGroup>, string>.All(new List<Promise<List<IndicatorFunctionGroup>, string>>
                    {
                        GetPurchasedIndicatorGroups(),
                        GetSavedIndicatorGroups()
                    }).Then(groupsArray => {
                        // Checked again because another call may have filled the cache while both
                        // requests were pending; in that case the list already stored is kept.
                        if (userIndicatorGroups == null)
                        {
                            lock (userIndicatorGroupsLock)
                            {
                                userIndicatorGroups = groupsArray[0].Concat(groupsArray[1]).ToList();
                            }
                        }
                        resolve(userIndicatorGroups);
                    }, error => {
                        // If either request fails, this promise is rejected and
                        // userIndicatorGroups stays null, so a later call tries again.
                        reject(error);
                    });
                });
            }
            else
            {
                return GetPurchasedIndicatorGroups();
            }
        }

        /// <summary>
        /// Resolves with a single group that holds every indicator in the enabled-indicators
        /// response. The request is pushed through TaskRestraint under a fixed key, and its result
        /// is cached in purchasedIndicatorGroups.
        /// </summary>
        public static Utils.Promise<List<IndicatorFunctionGroup>, string> GetPurchasedIndicatorGroups()
        {
            return new Utils.Promise<List<IndicatorFunctionGroup>, string>((resolve, reject) => {
                if (purchasedIndicatorGroups != null)
                {
                    resolve(purchasedIndicatorGroups);
                    return;
                }

                Utils.TaskRestraint.PushTask("indicator_getMyEnabledIndicators", () => {
                    return new Utils.Promise<object, object>((resolve1, reject1) => {
                        ResourceManager.RequestWithCacheDirectly("indicator", "getMyEnabledIndicators", null, indicators => {
                            resolve1(indicators);
                        }, error => {
                            reject1(error);
                        });
                    });
                }, 5000).Then(indicators => {
                    if (purchasedIndicatorGroups == null)
                    {
                        lock (purchasedIndicatorGroupsLock)
                        {
                            // The response array becomes the funcs of one built group with a fixed
                            // _id and sort, so it can go through the same parser as the embedded
                            // groups.
                            JArray groups = new JArray();
                            JObject group = new JObject
                            {
                                {"_id", 1001 },
                                {"sort", 1000 },
                                {"category", "指标公式" },
                                {"cat_name", "指标公式" },
                                {"funcs", (JToken)indicators },
                            };
                            // The response must be a JSON array. When it is empty, the group is
                            // still created but gets a different category and cat_name label, so
                            // callers receive one empty group instead of an empty list.
                            if (((JArray)indicators).Count == 0)
                            {
                                group["category"] = "还没有购买指标公式";
                                group["cat_name"] = "还没有购买指标公式";
                            }
                            groups.Add(group);

                            purchasedIndicatorGroups = CreateIndicatorGroupsByJSON(groups);
                        }
                    }
                    resolve(purchasedIndicatorGroups);
                }, error => {
                    reject((string)error);
                });
            });
        }

        /// <summary>
        /// Same flow as GetPurchasedIndicatorGroups, but for the saved-indicator request. It uses
        /// its own fixed _id, and its sort value is one higher than the purchased group's.
        /// </summary>
        public static Utils.Promise<List<IndicatorFunctionGroup>, string> GetSavedIndicatorGroups()
        {
            return new Utils.Promise<List<IndicatorFunctionGroup>, string>((resolve, reject) => {
                if (savedIndicatorGroups != null)
                {
                    resolve(savedIndicatorGroups);
                    return;
                }

                Utils.TaskRestraint.PushTask("indicator_getMySavedIndicator", () => {
                    return new Utils.Promise<object, object>((resolve1, reject1) => {
                        ResourceManager.RequestWithCacheDirectly("indicator", "getMySavedIndicator", null, indicators => {
                            resolve1(indicators);
                        }, error => {
                            reject1(error);
                        });
                    });
                }, 5000).Then(indicators => {
                    if (savedIndicatorGroups == null)
                    {
                        lock (savedIndicatorGroupsLock)
                        {
                            JArray groups = new JArray();
                            JObject group = new JObject
                            {
                                {"_id", 1002 },
                                {"sort", 1001 },
                                {"category", "我的指标" },
                                {"cat_name", "我的指标" },
                                {"funcs", (JToken)indicators },
                            };
                            if (((JArray)indicators).Count == 0)
                            {
                                group["category"] = "还没有保存指标公式";
                                group["cat_name"] = "还没有保存指标公式";
                            }
                            groups.Add(group);

                            savedIndicatorGroups = CreateIndicatorGroupsByJSON(groups);
                        }
                    }
                    resolve(savedIndicatorGroups);
                }, error => {
                    reject((string)error);
                });
            });
        }

        #region 指标函数
        /// <summary>
        /// Resolves with Clone() of the registered function, not the registered object. It looks in
        /// indicatorById first, then loads all three group sources, which registers their
        /// functions. Only then does it request this id alone from the backend.
        /// </summary>
        public static Utils.Promise<IndicatorFunction, string> GetIndicatorById(string id)
        {
            return new Utils.Promise<IndicatorFunction, string>((resolve, reject) => {
                if (indicatorById.ContainsKey(id))
                {
                    resolve(indicatorById[id].Clone());
                    return;
                }

                // Loading any group fills indicatorById as a side effect, so the groups are loaded
                // first (a loaded group resolves at once) and the id is checked again after.
                Utils.Promise<List<IndicatorFunctionGroup>, string>.All(new List<Promise<List<IndicatorFunctionGroup>, string>>
                {
                    GetSystemStoplossGroups(),
                    GetSystemIndicatorGroups(),
                    GetUserIndicatorGroups(true)
                }).Then(data => {
                    // A miss here means the id is in none of the stoploss, system, purchased or
                    // saved groups.
                    if (indicatorById.ContainsKey(id))
                    {
                        resolve(indicatorById[id].Clone());
                        return;
                    }

                    // The task key includes the id, so lookups of different ids are pushed as
                    // separate tasks.
                    TaskRestraint.PushTask("indicator_getIndicatorsByIds_" + id, () => {
                        // 没有该指标，网络请求
                        return new Promise<object, object>((resolve1, reject1) => {
                            // The id is placed into the JSON text as is, without quotes around it.
                            ResourceManager.Request("indicator", "getIndicatorsByIds", JObject.Parse("{indicator_list: " + id + "}"), datas => {
                                resolve1(datas);
                            }, error => {
                                reject1(error);
                            }, false, false);
                        });
                    }, 5000).Then(datas => {

                        // Only the first element of the response array is used. It is parsed with
                        // an empty category, which also registers it in indicatorById, so the next
                        // lookup of this id is answered from the dictionary.
                        resolve(GetIndicatorFunctionByJSON(((JArray)datas)[0], "").Clone());
                    }, error => {
                        reject((string)error);
                    });
                }, error => {
                    reject(error);
                });
            });
        }

        /// <summary>
        /// Matches args to Params by position. args must have at least as many elements as Params
        /// has entries; any extra elements are ignored. The values are set on the object
        /// GetIndicatorById resolved with, which is a Clone of the registered entry.
        /// </summary>
        public static Promise<IndicatorFunction, string> GetIndicatorByIdAndArgs(string id, IEnumerable<object> args)
        {
            return new Promise<IndicatorFunction, string>((resolve, reject) => {
                GetIndicatorById(id).Then(func => {
                    for (int i = 0; i < func.Params.Count; i++)
                    {
                        func.Params[i].SetCurrentValue(args.ElementAt(i));
                    }

                    resolve(func);
                }, error => {
                    reject(error);
                });
            });
        }

        /// <summary>
        /// Sets every group cache to null and calls RemoveCache for the two user indicator
        /// requests. Lists handed out earlier are not changed, only dropped from the static fields,
        /// and GetIndicatorById misses until the groups are loaded again.
        /// </summary>
        public static void MarkIndicatorsToBeRefreshed()
        {
            ResourceManager.RemoveCache("indicator", "getMyEnabledIndicators", null);

            ResourceManager.RemoveCache("indicator", "getMySavedIndicator", null);

            userIndicatorGroups = null;

            systemIndicatorGroups = null;

            purchasedIndicatorGroups = null;

            savedIndicatorGroups = null;

            systemStoplossGroups = null;

            // A new dictionary is assigned instead of clearing the old one.
            indicatorById = new Dictionary<string, IndicatorFunction>();
        }

        #endregion

        #region 数据转换
        /// <summary>
        /// Each group token needs _id, category, cat_name, an int-convertible sort and a funcs
        /// array. Functions in a group are ordered by NameShorts, the pinyin initials of their
        /// name. OrderBy is stable, so equal initials keep their JSON order. For example, initials
        /// ZX and BL come out as BL, then ZX.
        /// </summary>
        private static List<IndicatorFunctionGroup> CreateIndicatorGroupsByJSON(JArray groupsJson)
        {
            var groups = new List<IndicatorFunctionGroup>();
            foreach (JToken groupJson in groupsJson)
            {
                var group = new IndicatorFunctionGroup();
                var functions = new List<IndicatorFunction>();

                var functionsJson = (JArray)groupJson["funcs"];

                group.Id = groupJson["_id"].ToString();
                group.Category = groupJson["category"].ToString();
                group.CategoryName = groupJson["cat_name"].ToString();
                group.Sort = (int)groupJson["sort"];


                foreach (JToken functionJson in functionsJson)
                {
                    // Each function is given the group's category value, not its cat_name.
                    var function = GetIndicatorFunctionByJSON(functionJson, group.Category);
                    functions.Add(function);
                }
                group.childFunctions = functions.OrderBy(o => o.NameShorts).ToList();

                groups.Add(group);
            }

            return groups;
        }

        /// <summary>
        /// Builds one function and registers it in indicatorById under its ID, replacing any
        /// earlier entry with that ID, so the last group parsed wins when IDs repeat. _id, name,
        /// pattern and a params array must be present. description becomes an empty string when it
        /// is missing or not a JSON string, and function_name becomes empty when it is missing.
        /// </summary>
        private static IndicatorFunction GetIndicatorFunctionByJSON(JToken funcJson, string category)
        {
            var function = new IndicatorFunction();

            var paramsJson = (JArray)funcJson["params"];
            function.ID = funcJson["_id"].ToString();

            function.Category = category;

            function.Name = funcJson["name"].ToString();

            function.NameShorts = PinyinHelper.GetPinyinInitials(function.Name);

            function.Description = (funcJson["description"] != null && funcJson["description"].Type.Equals(JTokenType.String)) ? funcJson["description"].ToString() : "";

            function.FunctionName = funcJson["function_name"] != null ? funcJson["function_name"].ToString() : string.Empty;

            function.Pattern = funcJson["pattern"].ToString();

            function.Params = new List<IndicatorParam>();
            foreach (JToken paramJson in paramsJson)
            {
                function.Params.Add(IndicatorParam.GetIndicatorParamByJSON(paramJson));
            }

            indicatorById[function.ID] = function;

            return function;
        }
        #endregion
    }
}
