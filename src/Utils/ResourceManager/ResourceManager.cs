/*
 * Entry point for named API calls: Apis turns an api set, a name and JSON data into RequestData,
 * and HttpHelper sends it. Callback and Promise forms both exist. Each has a no-cache variant, a
 * cache-then-refresh variant, and a variant that stops at a cache hit. RemoveCache deletes a
 * call's stored reply by the same MD5 key that HttpHelper uses.
 */
using Newtonsoft.Json.Linq;
using System;

namespace quant.Utils.ResourceManager
{
    class ResourceManager
    {
        public static void Request(string apiSet, string apiName, JObject data, Action<JToken> successCallback, Action<string> errorCallback, bool isUseCache = false, bool isNotRequestWithCache = false)
        {
            RequestData rd = Apis.GetRequestData(apiSet, apiName, data, isUseCache, isNotRequestWithCache);
            // When Apis returns null, no request is sent and errorCallback gets a fixed message.
            if (null != rd)
                HttpHelper.RequestAsync(rd, successCallback, errorCallback);
            else
                errorCallback?.Invoke("网络请求错误！");
        }

        public static void RequestWithCache(string apiSet, string apiName, JObject data, Action<JToken> successCallback, Action<string> errorCallback)
        {
            Request(apiSet, apiName, data, successCallback, errorCallback, true);
        }

        public static void RequestWithCacheDirectly(string apiSet, string apiName, JObject data, Action<JToken> successCallback, Action<string> errorCallback)
        {
            Request(apiSet, apiName, data, successCallback, errorCallback, true, true);
        }

        /// <summary>
        /// With caching on, the wrapped callbacks can call resolve twice: once from the cache and
        /// once for a changed server reply.
        /// </summary>
        public static Promise<JToken, string> PromiseRequest(string apiSet, string apiName, JObject data, bool isUseCache = false, bool isNotRequestWithCache = false)
        {
            return new Promise<JToken, string>((Action<JToken> resolve, Action<string> reject)=>{
                Request(apiSet, apiName, data,
                    (JToken json)=>{
                        resolve(json);
                    }, (string error)=>{
                        reject(error);
                    }, isUseCache, isNotRequestWithCache);
            });
        }

        public static Promise<JToken, string> PromiseRequestWithCache(string apiSet, string apiName, JObject data = null)
        {
            return PromiseRequest(apiSet, apiName, data, true);
        }

        public static Promise<JToken, string> PromiseRequestWithCacheDirectly(string apiSet, string apiName, JObject data)
        {
            return PromiseRequest(apiSet, apiName, data, true, true);
        }

        public static void RemoveCache(string apiSet, string apiName, JObject data = null)
        {
            // The cache flags are not part of the text the MD5 comes from, so passing false for
            // both still gives the key that cached calls were stored under.
            SQLiteCache.RemoveApiCacheString(Apis.GetRequestData(apiSet, apiName, data, false, false).GetMD5String());
        }
    }
}
