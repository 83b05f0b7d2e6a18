/*
 * Sends API requests with an optional SQLite-backed response cache and downloads files to disk.
 * RequestAsync first lets an interceptor claim the request, then may answer from the cache under
 * the request's MD5 key, then sends through one shared HttpClient. It parses the reply as JSON and
 * refreshes the cache. With caching on, a caller can hear twice: once from the cache and again
 * when the server reply differs.
 */
using Newtonsoft.Json.Linq;
using quant.Utils.RemoteLogs;
using System;
using System.IO;
using System.Net.Http;
using System.Text;

namespace quant.Utils.ResourceManager
{
    class HttpHelper
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// As an async void method, it returns at its first await and delivers results only through
        /// the callbacks. Exceptions thrown by the interceptor or the cache lookup before the try
        /// do not reach errorCallback.
        /// </summary>
        public static async void RequestAsync(RequestData rd, Action<JToken> successCallback, Action<string> errorCallback)
        {
            if (null == rd)
                return;

            // A true result means the interceptor has handled the request and nothing else runs.
            if (HttpRequestInterceptor.Interceptor(rd, successCallback, errorCallback))
                return;

            string cacheString = string.Empty;
            if (rd.IsUseCache)
            {
                cacheString = SQLiteCache.GetApiCacheString(rd.GetMD5String());
                // A cache hit with no success callback is treated as a miss, so the request goes
                // out.
                if (!string.IsNullOrEmpty(cacheString) && null != successCallback)
                {
                    try
                    {
                        successCallback(JToken.Parse(cacheString));
                    }
                    catch (Exception e)
                    {
                        // A cached reply that fails to parse, or a callback that throws, is
                        // reported as an exception event rather than through errorCallback.
                        LogService.SendExceptionEvent(e);
                    }
                    // With this flag, a cache hit is final and no network call is made.
                    if (rd.IsNotRequestWithCache)
                        return;
                }
                else
                {
                    // Clearing the cached string makes any fresh reply count as changed.
                    cacheString = string.Empty;
                }
            }

            try
            {
                HttpRequestMessage requestMessage = new HttpRequestMessage
                {
                    RequestUri = new Uri(rd.Url),
                    Method = GetHttpMethodByName(rd.Method)
                };
                // Only POST gets a body: JSON, or "{}" when Data is null.
                if (requestMessage.Method == HttpMethod.Post)
                {
                    requestMessage.Content = new StringContent((null != rd.Data) ? rd.Data.ToString() : "{}", Encoding.UTF8, "application/json");
                }
                if (null != rd.Header)
                {
                    foreach (var i in rd.Header)
                    {
                        requestMessage.Headers.Add(i.Key, i.Value.ToString());
                    }
                }
                HttpResponseMessage respMessage = await client.SendAsync(requestMessage);
                string respString = await respMessage.Content.ReadAsStringAsync();
                // For a failed status, errorCallback receives the response body text, not the
                // status code.
                if (!respMessage.IsSuccessStatusCode)
                {
                    errorCallback?.Invoke(respString);
                    return;
                }
                if (rd.IsUseCache)
                {
                    // An unchanged reply calls no callback and writes nothing, so a caller already
                    // served from the cache hears only once.
                    if (!respString.Equals(cacheString))
                    {
                        // A reply that is not JSON, or an exception thrown by the success
                        // callback, sends the raw body to errorCallback, and in the parse case the
                        // cache is not updated.
                        try
                        {
                            JToken respJson = JToken.Parse(respString);
                            SQLiteCache.SetApiCacheString(rd.GetMD5String(), respString);
                            successCallback?.Invoke(respJson);
                        }
                        catch
                        {
                            errorCallback?.Invoke(respString);
                        }
                    }
                    // 如果数据未更新，则不调用 callback
                }
                else
                {
                    if (null != successCallback)
                    {
                        try
                        {
                            JToken respJson = JToken.Parse(respString);
                            successCallback(respJson);
                        }
                        catch
                        {
                            errorCallback?.Invoke(respString);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // URI, network and method-name errors reach errorCallback as exception text.
                errorCallback?.Invoke(e.ToString());
            }
        }

        /// <summary>
        /// A null filename throws before the first await, so the exception reaches the caller
        /// directly. Status, network and file errors call errorCallback with no details. The file
        /// is created or truncated and written asynchronously with a large buffer.
        /// </summary>
        public static async void Download(string requestUri, string filename, Action successCallback, Action errorCallback=null)
        {
            if (filename == null)
            {
                throw new ArgumentNullException(filename);
            }

            using (HttpClient httpClient = new HttpClient())
            {
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, requestUri))
                {
                    try
                    {
                        HttpResponseMessage response = await httpClient.SendAsync(request);
                        response.EnsureSuccessStatusCode();

                        using (Stream contentStream = await response.Content.ReadAsStreamAsync())
                        using (Stream stream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None, 5000000, true))
                        {
                            await contentStream.CopyToAsync(stream);
                            // The file is closed before successCallback runs, so it is complete by
                            // the time the callback sees it.
                            stream.Close();
                            successCallback?.Invoke();
                        }
                    }
                    catch (Exception)
                    {
                        errorCallback?.Invoke();
                    }
                }
            }
        }

        private static HttpMethod GetHttpMethodByName(string name)
        {
            // The match ignores case. Names not listed, such as "PATCH", fall through to GET, and
            // a null name throws, which inside RequestAsync goes to errorCallback.
            switch (name.ToUpper())
            {
                case "GET":
                default:
                    return HttpMethod.Get;
                case "POST":
                    return HttpMethod.Post;
                case "PUT":
                    return HttpMethod.Put;
                case "DELETE":
                    return HttpMethod.Delete;
                case "HEAD":
                    return HttpMethod.Head;
            }
        }
    }
}
