/*
 * Describes one API request (method, URL, JSON body and headers) plus the two cache flags
 * HttpHelper reads. ToString includes all four request fields and feeds both GetHashCode and the
 * MD5 cache key, so requests that differ in any of them are cached separately. The flags are not
 * part of that text.
 */
using Newtonsoft.Json.Linq;
using System;

namespace quant.Utils.ResourceManager
{
    class RequestData
    {
        public bool IsUseCache { get; set; }

        /// <summary>
        /// Matters only when IsUseCache is on, where a cache hit then skips the network.
        /// </summary>
        public bool IsNotRequestWithCache { get; set; }

        public string Method { get; set; }
        public string Url { get; set; }
        public JToken Data { get; set; }

        public JObject Header { get; set; }

        public RequestData(bool isUseCache = true)
        {
            IsUseCache = isUseCache;
        }

        public RequestData(bool isUseCache = true, bool isNotRequestWithCache = false)
        {
            IsUseCache = isUseCache;
            IsNotRequestWithCache = isNotRequestWithCache;
        }

        public RequestData(string method, string url, JToken data = null, JObject header = null, bool isUseCache = true, bool isNotRequestWithCache = false)
        {
            // The method is upper-cased when stored, and a null method throws here.
            Method = method.ToUpper();
            Url = url;
            Data = data;
            Header = header;
            IsUseCache = isUseCache;
            IsNotRequestWithCache = isNotRequestWithCache;
        }

        public string GetMD5String()
        {
            return QuantMD5.Encrypt(ToString());
        }

        /// <summary>
        /// Unlike ToString, GetId leaves out the headers.
        /// </summary>
        public string GetId()
        {
            return "Method: " + Method + " Url: " + Url + " Data: " + ((null == Data) ? "null" : Data.ToString());
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return "Method: " + Method + " Url: " + Url + " Data: " + ((null == Data) ? "null" : Data.ToString()) + " Header: " + ((null == Header) ? "null" : Header.ToString());
        }
    }
}
