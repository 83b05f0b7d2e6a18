/*
 * Groups indicator functions under one category and serializes the group together with its
 * functions' definitions. The childGroups list is stored, but ToJSON writes only the direct
 * functions.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
namespace quant.Models
{
    class IndicatorFunctionGroup : JSONData
    {
        /// <summary>
        /// 排序使用的序号 暂时无用
        /// </summary>
        public int Sort = 0;
        /// <summary>
        /// 函数分组的ID
        /// </summary>
        public string Id;
        /// <summary>
        /// 该分组下的指标函数分类
        /// </summary>
        public string Category;
        /// <summary>
        /// 该分组下的指标函数分类的中文名称
        /// </summary>
        public string CategoryName;
        /// <summary>
        /// 是否可用，即是否选中了该项指标；暂时无用
        /// </summary>
        public bool IsEnabled = true;
        /// <summary>
        /// 获取该函数分组下的所有孩子分组，用来支持多层次的函数分组，暂时无用
        /// </summary>
        public List<IndicatorFunctionGroup> childGroups;
        /// <summary>
        /// 获取该函数分组下的所有孩子函数
        /// </summary>
        public List<IndicatorFunction> childFunctions;


        public IndicatorFunctionGroup() { }
        
        /// <summary>
        /// Leaves Id null, and ToJSON parses Id with int.Parse, which throws on null; set Id before
        /// serializing a group built here.
        /// </summary>
        public IndicatorFunctionGroup(int sort, string category, string categoryName, 
            List<IndicatorFunction> functions, List<IndicatorFunctionGroup> groups)
        {
            Sort = sort;
            Category = category;
            CategoryName = categoryName;
            childGroups = groups;
            childFunctions = functions;
        }

        public IndicatorFunctionGroup(int sort, string id, string category, string categoryName,
            List<IndicatorFunction> functions, List<IndicatorFunctionGroup> groups)
        {
            Sort = sort;
            Id = id;
            Category = category;
            CategoryName = categoryName;
            childGroups = groups;
            childFunctions = functions;
        }
        
        public override JToken ToJSON(int type=0)
        {
            JObject jGroup = new JObject();
            JArray jFunctions = new JArray();
            jGroup["id"] = int.Parse(Id);
            jGroup["sort"] = Sort;
            jGroup["category"] = Category;
            jGroup["cat_name"] = CategoryName;
            
            // A null function list still yields an empty "funcs" array, so readers always find the
            // key.
            if(childFunctions != null)
            {
                foreach(var f in childFunctions)
                {
                    // Each function's ToJSON iterates its Params, so every child function needs a
                    // non-null parameter list.
                    jFunctions.Add(f.ToJSON());
                }
            }
            jGroup["funcs"] = jFunctions;
            return jGroup;
        }
    }
}
