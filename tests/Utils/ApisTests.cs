/*
 * Checks how Apis.GetRequestData turns a group name, an entry name and a JSON object into a
 * method, URL and body. Path placeholders are filled from the data, and the remaining fields
 * become the query for a GET or the body for a POST.
 */
using Newtonsoft.Json.Linq;
using quant.Utils.ResourceManager;
using Xunit;

namespace quant.Tests.Utils
{
    // GetRequestData reads the signed-in user.
    [Collection("User")]
    public class ApisTests
    {
        [Fact]
        public void AGetFillsThePathFromTheDataAndSendsTheRestAsTheQuery()
        {
            var data = JObject.Parse("{strategy_id: 's1', page: 2, size: 20}");
            RequestData request = Apis.GetRequestData("backtrack", "getStockBacktrackOrders", data);

            Assert.Equal("GET", request.Method);
            Assert.EndsWith("/v1/strategy/s1/orders.json?page=2&size=20", request.Url);
            Assert.Null(request.Data);
            // The path value is removed from the caller's own object, so it is gone from that
            // object afterwards.
            Assert.Null(data["strategy_id"]);

            request = Apis.GetRequestData("backtrack", "getStockBacktrackOrders", JObject.Parse("{strategy_id: 's1', page: '1&size=5 页'}"));
            // Query values are URL-encoded, so the '&', the '=' and the space in a value cannot
            // start a new parameter.
            Assert.EndsWith("?page=1%26size%3D5%20%E9%A1%B5", request.Url);
        }

        [Fact]
        public void APostSendsWhatThePathLeavesAsTheBody()
        {
            RequestData request = Apis.GetRequestData("backtrack", "subscribeStrategy", JObject.Parse("{strategy_id: 's1', months: 3}"));

            Assert.Equal("POST", request.Method);
            Assert.EndsWith("/v1/strategy/s1/subscribe.json", request.Url);
            Assert.True(JToken.DeepEquals(JObject.Parse("{months: 3}"), request.Data));
        }

        [Fact]
        public void AMissingPathValueOrAnUnknownEntryGivesNoRequest()
        {
            // Without strategy_id the path cannot be filled, so null comes back instead of a
            // request.
            Assert.Null(Apis.GetRequestData("backtrack", "getProgressById", new JObject()));
            Assert.Null(Apis.GetRequestData("backtrack", "noSuchEntry", null));
        }
    }
}
