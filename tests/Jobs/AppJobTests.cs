using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using quant.Utils;
using quant.Utils.RemoteLogs;
using quant.Utils.ResourceManager;
using Xunit;
using static quant.Tests.Jobs.Job;

namespace quant.Tests.Jobs
{
    [Collection("User")]
    public class AppJobTests
    {
        [Fact]
        public void TheUpdateCheckFindsALatestVersionThatIsNotTheRunningOne()
        {
            Assert.False(Reply(AppUpdater.CheckUpdate()));
            Assert.Equal("未发现更新", AppUpdater.GoUpdate());

            ServerFixture.Server.SetLatestVersion("0123456789abcdef0123456789abcdef01234567");
            try
            {
                Assert.True(Reply(AppUpdater.CheckUpdate()));
                // It would start the updater with the version and package found; no updater is installed here.
                Assert.Equal("更新程序损坏，请重新安装“量化大师”", AppUpdater.GoUpdate());
            }
            finally
            {
                ServerFixture.Server.SetLatestVersion(null);
            }
        }

        [Fact]
        public void AnalyticsSendsTheSessionStartToTheServer()
        {
            int userId = SignIn().UserId;
            // What App's start-up does, 1 ms after the main window shows.
            LogService.Init(new EventOptions("com.example.quant", Hosts.GetAddress("http://api.analytics.example/v1")));
            LogService.SendSessionStartEvent();

            Until(() => ServerFixture.Server.Events.Any(package => package["events"].Any(ev => (string)ev["name"] == "session_start" && (int)ev["user_id"] == userId)));
        }

        [Fact]
        public void TheStorageSizesCountWhatIsPutInTheCachesAndNothingOnceCleared()
        {
            SignIn();
            // The storage page's measures and 清除缓存 (ImageHelper holds WPF images and the page MessageBoxes,
            // which Mono cannot load; ImageHelper measures and clears its folder with DownloadHelper's code).
            System.Action clear = () =>
            {
                SQLiteCache.ClearApiCache();
                DownloadHelper.ClearFileCache(Cache.ImagePath);
                DownloadHelper.ClearFileCache();
            };
            clear();
            Reply<JToken>((ok, fail) => ResourceManager.RequestWithCache("stock", "getStocks", null, ok, fail));
            File.WriteAllBytes(Cache.ImagePath + "\\qrcode.png", new byte[3 * 1024]);
            File.WriteAllBytes(Cache.DownloadPath + "\\data.7z", new byte[5 * 1024]);
            Assert.True(SQLiteCache.GetApiCacheBytes() > 0);
            Assert.Equal(3 * 1024, DownloadHelper.GetFileCacheBytes(Cache.ImagePath));
            Assert.Equal(5 * 1024, DownloadHelper.GetFileCacheBytes());

            clear();
            Assert.Equal(0, SQLiteCache.GetApiCacheBytes() + DownloadHelper.GetFileCacheBytes(Cache.ImagePath) + DownloadHelper.GetFileCacheBytes());
        }
    }
}
