/*
 * Fetches the stock data offered for a key through the cached request layer and resolves a Promise
 * with lists of StockData, or rejects it with an error string. It reads the reply's "list" array.
 * A flat array is wrapped so that a single set and several sets both come out as a list of lists.
 */
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using quant.Utils.ResourceManager;
using System;
using System.Collections.Generic;

namespace quant.Models
{
    class DownloadModel
    {
        /// <summary>
        /// Root folder for downloaded data files. StockData takes its Path from here through
        /// GetDataPath, so every StockData file is placed under this folder.
        /// </summary>
        public static readonly string basePath = DataStorage.BasePath + @"\data";

        public static string GetDataPath()
        {
            return basePath;
        }

        /// <summary>
        /// The cached request can deliver a reply from the cache and later a fresh server reply
        /// that differs, so the Then handler may run more than once for one call.
        /// </summary>
        public static Promise<List<List<StockData>>, string> GetAvailableStockDataListsByKey(string key)
        {
            return new Promise<List<List<StockData>>, string>((Action<List<List<StockData>>> resolve, Action<string> reject) =>
            {
                ResourceManager.PromiseRequestWithCache("data", "getAvailableDataList", JObject.Parse("{key: '" + key + "'}"))
                    .Then((JToken data) =>
                    {
                        try
                        {
                            var dataList = new List<List<StockData>>();
                            JArray arraydata = (JArray)data["list"];
                            // If the first element is not an array, the reply is one flat set: [a,
                            // b] becomes [[a, b]], which gives one inner list of two StockData. An
                            // empty array throws on index 0 and ends in the catch as a rejection.
                            if (!(arraydata[0] is JArray))
                            {
                                JArray temp = new JArray();
                                temp.Add(arraydata);
                                arraydata = temp;
                            }

                            foreach (var arrSets in arraydata)
                            {
                                var l = new List<StockData>();
                                foreach (var arrSet in (JArray)arrSets)
                                {
                                    l.Add(new StockData(arrSet));
                                }
                                dataList.Add(l);
                            }

                            resolve(dataList);
                        }
                        catch (Exception e)
                        {
                            // Any failure while building the lists becomes a rejection with the
                            // exception text. This includes a missing "list" field, which leaves
                            // arraydata null so that indexing it throws.
                            reject(e.ToString());
                        }
                    }, (string error) =>
                    {
                        reject(error);
                    });
            });
        }
    }
}
