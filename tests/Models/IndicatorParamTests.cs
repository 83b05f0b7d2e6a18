/*
 * Checks how indicator parameters are read from and written back to server JSON, which current
 * values they accept, and in which order validation messages appear, down to single ranges and
 * their step checks. Ratio params hold fractions in memory but percent strings on the wire.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using quant.Models;
using Xunit;

namespace quant.Tests.Models
{
    public class IndicatorParamTests
    {
        [Fact]
        public void ARatioParamFromTheServerIsReadAsFractionsAndWrittenBackAsItCame()
        {
            var json = JToken.Parse(@"{name: 'N', comment: 'c', params: {key: 'RATIO', default: '15%',
                PERCENT: {FROM: 5, TO: 50, STEP: 5}, MULTIPLE: {FROM: 1, TO: 10, STEP: 1}}}");
            var param = IndicatorParam.GetIndicatorParamByJSON(json);

            Assert.Equal(IndicatorParam.TYPE_PERCENT_MULTI, param.Type);
            // FROM 5 in the PERCENT block is read as 0.05 and the '15%' default as 0.15; the last
            // argument compares to ten decimal places.
            Assert.Equal(0.05, param.RangeList[0].Min, 10);
            Assert.Equal(0.15, param.CurrentValue, 10);
            Assert.True(param.IsValid);
            // Writing back must give exactly the JSON that was read, so the fraction-to-percent
            // conversion has to round-trip.
            Assert.True(JToken.DeepEquals(json, param.ToJSON()), param.ToJSON().ToString());

            // 0.29 * 100 lies just below 29 in floating point; the default must not drop a percent.
            json["params"]["default"] = "29%";
            Assert.Equal("29%", (string)IndicatorParam.GetIndicatorParamByJSON(json).ToJSON()["params"]["default"]);
        }

        [Fact]
        public void AStringParamTakesOnlyValuesFromItsList()
        {
            var param = IndicatorParam.GetIndicatorParamByJSON(JToken.Parse(
                "{name: 'MODE', params: {key: 'STRING', default: 'up', STRINGS: ['up', 'down']}}"));

            Assert.Equal(IndicatorParam.ParamType.Bool, param.Type);
            Assert.True(param.IsCurrentValueValid);
            param.SetCurrentValue("sideways");
            Assert.Equal("当前值不在可选范围内，当前可选范围为[ up, down ]", param.CurrentValueInvalidMessage);
        }

        [Fact]
        public void InvalidMessageReportsTheNameFirstThenTheDefaultThenTheRanges()
        {
            var param = new IndicatorParam(IndicatorParam.TYPE_INTEGER, "1N");
            Assert.Equal("指标公式参数名不能以数字开头", param.InvalidMessage);

            param.Name = "N";
            param.DefaultValue = 500;
            Assert.Equal("默认值不在设置的数值范围内", param.InvalidMessage);

            param.DefaultValue = 5;
            param.RangeList[0].Step = 0;
            // Range messages each end with a newline, unlike the name and default messages.
            Assert.Equal("步长不能为0\n", param.InvalidMessage);
        }

        [Fact]
        public void ACurrentValueMustLieInOneOfTheRanges()
        {
            var param = new IndicatorParam(IndicatorParam.TYPE_PERCENT_MULTI, "N");
            // The string is parsed as a number, and 3 falls in the second default range, [1, 10].
            param.SetCurrentValue("3");
            Assert.True(param.IsCurrentValueValid);

            param.SetCurrentValue(20.0);
            // 20 lies above both default ranges of a new percent-multiple param, and the message
            // lists each of them.
            Assert.Equal("当前数值不在可选的数值范围内，取值范围为: [0.01, 1] 和 [1, 10]", param.CurrentValueInvalidMessage);
        }

        [Fact]
        public void ARangeRejectsTooManyChoicesAndNoChoiceBetweenItsEnds()
        {
            var range = new IndicatorParamRange(IndicatorParamRange.TYPE_DECIMAL, 0, 10, 0.001);
            // A span of 0 to 10 with step 0.001 gives 10000 steps, above the limit of 1000 named
            // in the message.
            Assert.StartsWith("按照当前设置，该参数有超过1000种选择", range.StepInvalidMessage);

            range = new IndicatorParamRange(IndicatorParamRange.TYPE_INTEGER, 5, 1, 10);
            // A min of 5 above a max of 1 fails three checks at once, and InvalidMessage joins
            // them in this order, each ending with a newline.
            Assert.Equal("最小值不能大于最大值\n最大值不能小于最小值\n按照当前步长，在最大值和最小值之间没有可选数值。\n", range.InvalidMessage);
            Assert.False(range.IsValid);
        }
    }
}
