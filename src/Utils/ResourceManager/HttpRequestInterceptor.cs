/*
 * Returns canned JSON responses for a fixed set of requests instead of letting them reach the
 * network. The static map is built once, when the type is first used; each key is the id that
 * RequestData.GetId produces for a method, URL and optional body, and each value holds the outcome
 * to report. Interceptor looks up the id of an incoming request and, on a match, schedules the
 * stored success or error callback through TimerHelper.SetTimeout and returns true at once. On no
 * match it returns false, so the caller handles the request itself. The first entry lists two
 * keys, 'd' and '1m', which are the key query values used by the next two entries.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace quant.Utils.ResourceManager
{
    /// <summary>
    /// Holds only static state, so every caller shares the same lookup table and no instance is
    /// needed.
    /// </summary>
    class HttpRequestInterceptor
    {
        // return true if it's processed by HttpRequestInterceptor
        static readonly Dictionary<string, InterceptorData> map = new Dictionary<string, InterceptorData>(){
            {
                new RequestData (
                    method: "get",
                    url:    Hosts.GetAddress("http://203.0.113.10:12110/v1/data/available_list.json")
                ).GetId(),
                new InterceptorData(
                    isSuccessful: true,
                    successData: JToken.Parse ( @"
                        {list: [{name: '日K线数据', key: 'd'}, {name: '1分钟K线数据', key: '1m'}]}
                    "),
                    errorData: null
                )
            },
            {
                new RequestData (
                    method: "get",
                    url:    Hosts.GetAddress("http://203.0.113.10:12110/v1/data/available_list.json?key=d")
                ).GetId(),
                new InterceptorData(
                    isSuccessful: true,
                    successData: JToken.Parse ( @"
                    {'list':[{'year':2017,'key':'kline_d_2017','qcoin':18,'points':0,'purchased':false,'size':50000000},{'year':2016,'key':'kline_d_2016','qcoin':18,'points':0,'purchased':false,'size':50000000},{'year':2015,'key':'kline_d_2015','qcoin':18,'points':0,'purchased':true,'size':50000000},{'year':2014,'key':'kline_d_2014','qcoin':18,'points':0,'purchased':false,'size':50000000},{'year':2013,'key':'kline_d_2013','qcoin':18,'points':0,'purchased':true,'size':50000000},{'year':2011,'key':'kline_d_2011','qcoin':18,'points':0,'purchased':false,'size':50000000},{'year':2011,'key':'kline_d_2011','qcoin':18,'points':0,'purchased':false,'size':50000000},{'year':2010,'key':'kline_d_2010','qcoin':18,'points':0,'purchased':true,'size':50000000},{'year':2009,'key':'kline_d_2009','qcoin':18,'points':0,'purchased':false,'size':50000000},{'year':2008,'key':'kline_d_2008','qcoin':18,'points':0,'purchased':true,'size':50000000},{'year':2007,'key':'kline_d_2007','qcoin':18,'points':0,'purchased':true,'size':50000000},{'year':2006,'key':'kline_d_2006','qcoin':18,'points':0,'purchased':true,'size':50000000},{'year':2005,'key':'kline_d_2005','qcoin':18,'points':0,'purchased':false,'size':50000000},{'year':2004,'key':'kline_d_2004','qcoin':18,'points':0,'purchased':false,'size':50000000},{'year':2003,'key':'kline_d_2003','qcoin':18,'points':0,'purchased':true,'size':50000000},{'year':2002,'key':'kline_d_2002','qcoin':18,'points':0,'purchased':true,'size':50000000},{'year':2001,'key':'kline_d_2001','qcoin':18,'points':0,'purchased':false,'size':50000000}]}
                    "),
                    errorData: null
                )
            },
            {
                new RequestData (
                    method: "get",
                    url:    Hosts.GetAddress("http://203.0.113.10:12110/v1/data/available_list.json?key=1m")
                ).GetId(),
                new InterceptorData(
                    isSuccessful: true,
                    successData: JToken.Parse ( @"
                    {'list':[[{'key':'kline_1m_2017_01','month':1,'qcoin':18,'points':0,'purchased':false,'size':180000000,'year':2017},{'key':'kline_1m_2017_02','month':2,'qcoin':18,'points':0,'purchased':true,'size':180000000,'year':2017},{'key':'kline_1m_2017_03','month':3,'qcoin':18,'points':0,'purchased':true,'size':180000000,'year':2017},{'key':'kline_1m_2017_04','month':4,'qcoin':18,'points':0,'purchased':false,'size':180000000,'year':2017},{'key':'kline_1m_2017_05','month':5,'qcoin':18,'points':0,'purchased':true,'size':180000000,'year':2017},{'key':'kline_1m_2017_06','month':6,'qcoin':18,'points':0,'purchased':false,'size':180000000,'year':2017},{'key':'kline_1m_2017_07','month':7,'qcoin':18,'points':0,'purchased':false,'size':180000000,'year':2017},{'key':'kline_1m_2017_08','month':8,'qcoin':18,'points':0,'purchased':true,'size':180000000,'year':2017},{'key':'kline_1m_2017_09','month':9,'qcoin':18,'points':0,'purchased':false,'size':180000000,'year':2017},{'key':'kline_1m_2017_10','month':10,'qcoin':18,'points':0,'purchased':false,'size':180000000,'year':2017},{'key':'kline_1m_2017_11','month':11,'qcoin':18,'points':0,'purchased':false,'size':180000000,'year':2017},{'key':'kline_1m_2017_12','month':12,'qcoin':18,'points':0,'purchased':false,'size':180000000,'year':2017}],[{'key':'kline_1m_2016_01','month':1,'qcoin':18,'points':0,'purchased':false,'size':180000000,'year':2016},{'key':'kline_1m_2016_02','month':2,'qcoin':18,'points':0,'purchased':false,'size':180000000,'year':2016},{'key':'kline_1m_2016_03','month':3,'qcoin':18,'points':0,'purchased':false,'size':180000000,'year':2016},{'key':'kline_1m_2016_04','month':4,'qcoin':18,'points':0,'purchased':false,'size':180000000,'year':2016},{'key':'kline_1m_2016_05','month':5,'qcoin':18,'points':0,'purchased':false,'size':180000000,'year':2016},{'key':'kline_1m_2016_06','month':6,'qcoin':18,'points':0,'purchased':false,'size':180000000,'year':2016},{'key':'kline_1m_2016_07','month':7,'qcoin':18,'points':0,'purchased':true,'size':180000000,'year':2016},{'key':'kline_1m_2016_08','month':8,'qcoin':18,'points':0,'purchased':true,'size':180000000,'year':2016},{'key':'kline_1m_2016_09','month':9,'qcoin':18,'points':0,'purchased':true,'size':180000000,'year':2016},{'key':'kline_1m_2016_10','month':10,'qcoin':18,'points':0,'purchased':false,'size':180000000,'year':2016},{'key':'kline_1m_2016_11','month':11,'qcoin':18,'points':0,'purchased':true,'size':180000000,'year':2016},{'key':'kline_1m_2016_12','month':12,'qcoin':18,'points':0,'purchased':false,'size':180000000,'year':2016}]]}
                    "),
                    errorData: null
                )
            },
            {
                new RequestData (
                    method: "post",
                    url:    Hosts.GetAddress("http://203.0.113.10:12110/v1/data/purchase.json"),
                    data:   JObject.Parse("{key: 'kline_d_2017'}")
                ).GetId(),
                new InterceptorData(
                    isSuccessful: true,
                    successData: JToken.Parse ( @"
                    {success: true}
                    "),
                    errorData: null
                )
            }
        };

        /// <summary>
        /// Returns true when the request matches a canned entry, which means the caller must not
        /// send it; the callbacks then run later through the timer, never before this method
        /// returns.
        /// </summary>
        public static bool Interceptor (RequestData data, Action<JToken> successCallback, Action< /*error data*/ string> errorCallback) {
            // A null request can't be matched, so it is handed back to the caller as not
            // intercepted.
            if (data == null) { return false; }
            // A request matches only when its id equals one computed for a map key, so the method,
            // URL and body must produce the same id as the RequestData built in the map
            // initializer.
            string id = data.GetId();
            if (map.ContainsKey(id)) {
                // The entry is captured here so the delayed lambda reads the same object even
                // though the lookup happens now.
                var res = map[id];
                // Runs after res.timeout, which is 300 for every entry in the map because none
                // passes a timeout.
                TimerHelper.SetTimeout(() => {
                    // Exactly one branch is picked by isSuccessful; when the matching callback is
                    // null, nothing runs and the other callback is not used as a fallback.
                    if (res.isSuccessful && successCallback != null) { successCallback(res.successData); }
                    else if (!res.isSuccessful && errorCallback != null) { errorCallback(res.errorData); }
                }, res.timeout, false);
                // True is returned whether or not any callback was supplied, so a matched request
                // is swallowed even when nobody listens for its result.
                return true;
            } else {
                // No entry for this id, so the caller proceeds with its own request.
                return false;
            }
        }

        /// <summary>
        /// Describes one canned outcome: success with a JToken, or failure with a string message,
        /// delivered after a delay.
        /// </summary>
        class InterceptorData
        {
            public bool isSuccessful;
            /// <summary>
            /// Passed as the delay to TimerHelper.SetTimeout.
            /// </summary>
            public int timeout;
            /// <summary>
            /// Passed to the success callback only when isSuccessful is true.
            /// </summary>
            public JToken successData;
            /// <summary>
            /// Passed to the error callback only when isSuccessful is false; every map entry sets
            /// it to null.
            /// </summary>
            public string errorData;

            /// <summary>
            /// With no arguments the defaults describe a failure with a fixed message, so an entry
            /// reports success only if it sets isSuccessful to true.
            /// </summary>
            public InterceptorData(bool isSuccessful = false, int timeout = 300, JToken successData = null, string errorData = "未设置 InterceptorData 参数！") {
                this.isSuccessful = isSuccessful;
                this.timeout = timeout;
                this.successData = successData;
                this.errorData = errorData;
            }
        }
    }
}
