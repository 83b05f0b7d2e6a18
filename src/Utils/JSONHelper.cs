/*
 * Reads a named member from a JSON token as type T without throwing.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace quant.Utils
{
    class JSONHelper
    {
        // 由JOject通过成员名获取数据
        public static T GetDataByName<T>(JToken json, String name, JTokenType requiredJTokenType = JTokenType.None)
        {
            if (json == null) { return default(T); }
            try
            {
                JToken member = json[name];
                if (member == null || member.Type.Equals(JTokenType.Null))
                {
                    return default(T);
                }
                if (requiredJTokenType != JTokenType.None)
                {
                    if (!member.Type.Equals(requiredJTokenType))
                    {
                        return default(T);
                    }
                }
                return member.ToObject<T>();
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
