/*
 * Checks how an indicator model becomes the JSON sent to the server, the order in which its
 * validation reports problems, and how publish parameters serialize. The tests share the signed-in
 * user through the "User" collection, so xUnit runs them one after another rather than in
 * parallel. xUnit also builds a fresh instance for each test, so the constructor signs in again
 * before every test.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using quant.Models;
using Xunit;

namespace quant.Tests.Models
{
    [Collection("User")]
    public class IndicatorDataTests
    {
        public IndicatorDataTests()
        {
            Jobs.Job.SignIn();
        }

        [Fact]
        public void ANewIndicatorIsUploadedWithItsTypeParamsAndTheThreeMarketIndexTestCases()
        {
            var indicator = new IndicatorData(IndicatorData.TYPE_SHAPE)
            {
                Name = "均线", Descriptoin = "D", Formula = "MA(N)", Pattern = "[N]日均线", FunctionName = "MAN",
                Keywords = new List<string> { "均线" },
                Params = new List<IndicatorParam> { new IndicatorParam(IndicatorParam.TYPE_INTEGER, "N") }
            };

            // The test expects three market index test cases in the payload, although none were
            // set on the indicator.
            var sent = (JObject)indicator.ToJSON();

            Assert.Null(indicator.InvalidMessage);
            Assert.Equal("SHAPE", (string)sent["type"]);
            Assert.Equal("MAN", (string)sent["function_name"]);
            Assert.Equal(new JArray("均线"), sent["keywords"]);
            // Each param is nested in the payload: its type key sits under params.key of that
            // param's entry.
            Assert.Equal("INT", (string)sent["params"][0]["params"]["key"]);
            Assert.Equal(new[] { "SH000001", "SZ399001", "SZ399006" }, ((JArray)sent["test_cases"]).Select(c => (string)c["symbol"]));
            // A new indicator has no id yet, so no _id is sent.
            Assert.Null(sent["_id"]);
        }

        [Fact]
        public void InvalidMessageReportsTheNameThenPatternThenFunctionNameThenParamsThenFormula()
        {
            // Each later step clears only the error currently reported, so the next assert shows
            // the following check in order: name, unrecognized pattern parameter, function name,
            // default value range, then empty formula.
            var indicator = new IndicatorData { Name = "均线!", Pattern = "[N]日均线", FunctionName = "1MA",
                Params = new List<IndicatorParam> { new IndicatorParam(IndicatorParam.TYPE_INTEGER, "M") } };
            Assert.Equal("指标公式名称只能包含中文，数字，字母和“- . % 空格”", indicator.InvalidMessage);

            indicator.Name = "均线";
            Assert.Equal("指标按钮文字中包含未识别参数: N", indicator.InvalidMessage);

            indicator.Params[0].Name = "N";
            Assert.Equal("指标公式函数名不能以数字开头", indicator.InvalidMessage);

            indicator.FunctionName = "MA";
            // Zero lies outside the integer param's default range, and the indicator reports that
            // param's message as its own.
            indicator.Params[0].DefaultValue = 0;
            Assert.Equal("默认值不在设置的数值范围内", indicator.InvalidMessage);

            indicator.Params[0].DefaultValue = 5;
            Assert.Equal("公式不能为空", indicator.InvalidMessage);
        }

        [Fact]
        public void PublishParamsSendTestCasesOnlyWhenSet()
        {
            var publish = new IndicatorPublishParams { Name = "N", Description = "D", Type = "技术指标", QCoin = 3 };
            var expected = JObject.Parse("{access: 'PRIVATE', name: 'N', description: 'D', type: '技术指标', major_ver: 1, minor_ver: 0, qcoin: 3, points: 0}");
            Assert.True(JToken.DeepEquals(expected, publish.ToJSON()), publish.ToJSON().ToString());

            // Setting TestCases adds a test_cases array, and the year 2016 is expanded into a
            // start_time and end_time pair.
            publish.TestCases = new List<IndicatorTestCase> { new IndicatorTestCase("SZ000001", "平安银行", 2016) };
            expected["test_cases"] = JArray.Parse("[{start_time: 1451606400, end_time: 1483142400, stockname: '平安银行', symbol: 'SZ000001'}]");
            Assert.True(JToken.DeepEquals(expected, publish.ToJSON()), publish.ToJSON().ToString());
        }
    }
}
