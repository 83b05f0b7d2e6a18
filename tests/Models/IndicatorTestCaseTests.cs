using Newtonsoft.Json.Linq;
using quant.Models;
using Xunit;

namespace quant.Tests.Models
{
    public class IndicatorTestCaseTests
    {
        [Fact]
        public void ATestCaseOfAPastYearRunsThe365DaysToItsLastDay()
        {
            // 2016-07-01 UTC: the year is taken from end_time, the stock name falls back to the symbol.
            var testCase = IndicatorTestCase.GetIndicatorTestCaseByJSON(JToken.Parse("{symbol: 'SHSE.600519', end_time: 1467331200}"));

            var expected = JToken.Parse("{start_time: 1451606400, end_time: 1483142400, stockname: 'SHSE.600519', symbol: 'SHSE.600519'}");
            Assert.True(JToken.DeepEquals(expected, testCase.ToJSON()), testCase.ToJSON().ToString());
        }
    }
}
