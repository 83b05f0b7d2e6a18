using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils.ResourceManager;
using quant.ViewModels.Account;
using Xunit;
using static quant.Tests.Jobs.Job;

namespace quant.Tests.Jobs
{
    [Collection("User")]
    public class AccountJobTests
    {
        [Fact]
        public void SigningInByQRCodeStoresTheUserAndTheTokenThatTheServerAsksFor()
        {
            User.ClearUser();
            Assert.Null(User.GetInstance());

            QRCodeData code = Reply<QRCodeData>(User.GetLoginQrCode);
            Assert.False(code.IsExpired);
            // SetUser returns only after the account refresh that signing in starts, so the checks
            // below see the refreshed user.
            User user = SetUser(Reply<JObject>(code.CheckIsLogin));

            // Signing "local" in at the server again gives the server's record of that user, whose
            // id and token the QR login must have stored.
            JObject record = ServerFixture.Server.SignIn("local", null);
            Assert.Equal((int)record["user"]["id"], user.UserId);
            Assert.Equal((string)record["user"]["auth_token"], user.Authtoken);
            Assert.Equal("本机用户", User.GetInstance().Nickname);
        }

        [Fact]
        public void SigningOutForgetsTheUserAndTheRequestsAfterItCarryNoToken()
        {
            SignIn();
            // The sign-out button's call (AccountMainViewModel.OnNavButtonClick asks first in a MessageBox).
            User.ClearUser();
            Assert.Null(User.GetInstance());
            // Refusal fails the test unless the request is rejected, and returns the rejection
            // text, here the request to sign in first.
            Assert.Equal("请先登录", Refusal(ResourceManager.PromiseRequest("backtrack", "fetchAccount", null)));
        }

        [Fact]
        public void RefreshingTheAccountShowsTheBalanceAndVipLevelThatBillingSet()
        {
            User user = SignIn("vip", "会员");
            // The first tab's view model is taken before billing changes, so the checks below show
            // it updating on the refresh rather than reading the account once when built.
            var info = (AccountViewModel)new AccountMainViewModel().GetNavTabs()[0].ViewModel;
            Assert.Equal("0枚", info.QCoin);

            // The refresh button's call (AccountMainViewModel.OnNavButtonClick, which also holds the
            // sign-out MessageBox and so does not load under Mono).
            ServerFixture.Server.SetAccount(user.UserId, 30, 200, JArray.Parse("[{name: 'quant.pro', expired_at: '2099-01-01T00:00:00.000Z'}]"));
            Reply<User>(User.RefreshUser);

            Assert.Equal("30枚", info.QCoin);
            Assert.Equal("200个", info.Points);
            Assert.Equal("专家VIP", info.Vip);
        }

        [Fact]
        public void TheApiCacheCallsBackAgainOnlyForAChangedReplyAndItsDirectModeNeverAsksAgain()
        {
            SignIn("cache", "缓存");
            var lists = new List<JToken>();
            var functions = new List<JToken>();
            ResourceManager.RequestWithCache("indicator", "getMySavedIndicators", null, lists.Add, null);
            ResourceManager.RequestWithCacheDirectly("indicator", "getMySavedIndicator", null, functions.Add, null);
            Until(() => lists.Count == 1 && functions.Count == 1);
            // Saving an indicator changes the server's reply to getMySavedIndicators, which is
            // what makes the next cached request call back twice.
            Reply<int>((ok, fail) => IndicatorModel.SaveIndicator(new IndicatorData { Name = "缓存", Formula = "C>O" }, ok, fail));

            // Changed: the stored reply, then the new one. Unchanged: the stored one only; direct: the stored one.
            ResourceManager.RequestWithCache("indicator", "getMySavedIndicators", null, lists.Add, null);
            Until(() => lists.Count == 3);
            ResourceManager.RequestWithCache("indicator", "getMySavedIndicators", null, lists.Add, null);
            ResourceManager.RequestWithCacheDirectly("indicator", "getMySavedIndicator", null, functions.Add, null);
            Thread.Sleep(1000);   // a reply that called back would have come by now

            // The first call gives the empty list (0). The call after saving gives the stored 0,
            // then the new 1. The last call gives only the stored 1, so there are four callbacks
            // in all. The direct calls give one callback each, and the second of them, the stored
            // reply, is empty.
            Assert.Equal(new[] { 0, 0, 1, 1 }, lists.ConvertAll(list => ((JArray)list["saved"]).Count));
            Assert.Equal(2, functions.Count);
            Assert.Empty(functions[1]);
        }
    }
}
