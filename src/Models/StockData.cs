/*
 * A concrete DownloadableData for stock data, built from one JSON item of the available-data
 * reply. It reads the key, purchase flag, size and prices from the JSON. The file goes under
 * DownloadModel's data folder as the key plus ".gz", and the display name is the year, or the year
 * and month. Purchase calls the purchase API and sets the flag on success, and CheckSumAsync runs
 * the archive checksum on a separate thread.
 */
using Newtonsoft.Json.Linq;
using quant.Utils;
using quant.Utils.ResourceManager;
using System;
using System.IO;
using System.Threading;

namespace quant.Models
{
    class StockData : DownloadableData
    {
        private string type;
        private string path;
        private string name;
        private string fileName;
        private string downloadUrl;

        private int size;
        private int qcoin;
        private int points;

        public override string Type
        {
            get => type;
        }

        public override string Path
        {
            get => path;
        }

        public override string Name
        {
            get => name;
        }

        public override string FileName
        {
            get => fileName;
        }

        public override string DownloadUrl
        {
            get => downloadUrl;
        }

        public override int Size
        {
            get => size;
        }

        public override int QCoin
        {
            get => qcoin;
        }

        public override int Points
        {
            get => points;
        }

        [Obsolete("执行很慢，可能造成UI线程的卡顿，建议使用 CheckSumAsync 方法。")]
        public override bool IsIntegrate
        {
            get => IsDownloaded && SevenZipHelper.CheckSum(FullFileName);
        }

        public StockData(JToken jsonData) : base(
                JSONHelper.GetDataByName<string>(jsonData, "key"),
                JSONHelper.GetDataByName<bool>(jsonData, "purchased")
            )
        {
            type = "stock";

            size = JSONHelper.GetDataByName<int>(jsonData, "size");
            qcoin = JSONHelper.GetDataByName<int>(jsonData, "qcoin");
            points = JSONHelper.GetDataByName<int>(jsonData, "points");

            path = DownloadModel.GetDataPath();

            // Without a "month" field, year 2017 gives "2017年"; with month 1 the name becomes
            // "2017年1月".
            name = (jsonData["month"] == null) ? JSONHelper.GetDataByName<int>(jsonData, "year") + "年" : JSONHelper.GetDataByName<int>(jsonData, "year") + "年" + JSONHelper.GetDataByName<int>(jsonData, "month") + "月";

            // Key "k" gives the file name "k.gz".
            fileName = Key + ".gz";
            downloadUrl = @"http://dldir1.qq.com/weixin/Windows/WeChatSetup.exe";
        }

        /// <summary>
        /// Rejects at once if the data is already purchased. Otherwise it sets the flag only when
        /// the request succeeds and passes any request error through unchanged.
        /// </summary>
        public override Promise<bool, string> Purchase()
        {
            return new Promise<bool, string>((Action<bool> resolve, Action<string> reject) =>
            {
                if (IsPurchased)
                {
                    reject("您已经购买过此数据，无需再次购买。");
                    return;
                }
                ResourceManager.PromiseRequest("data", "purchaseStockDataByKey", JObject.Parse("{key: '1m_2017_01'}"))
                    .Then((JToken data) =>
                    {
                        // Keeping the flag in step lets a later Download pass its purchase check
                        // without reloading the item.
                        SetIsPurchased(true);
                        resolve(true);
                    }, (string error) =>
                    {
                        reject(error);
                    });
            });
        }

        /// <summary>
        /// The callback runs on the new thread, not on the caller's thread. An item that is not
        /// downloaded reports false without running the checksum.
        /// </summary>
        public override void CheckSumAsync(Action<bool> callback)
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                callback?.Invoke((IsDownloaded) ? SevenZipHelper.CheckSum(FullFileName) : false);
            }));
            thread.Start();
        }
    }
}
