/*
 * Checks that GetStrategyName drops everything before the first " - " and that empty or null names
 * give an empty string.
 */
using quant.Utils;
using Xunit;

namespace quant.Tests.Utils
{
    public class StrategyNameHelperTests
    {
        [Theory]
        [InlineData("alice - 均线突破", "均线突破")]
        [InlineData("alice - a - b", "a - b")]
        [InlineData("均线突破", "均线突破")]
        [InlineData("", "")]
        [InlineData(null, "")]
        public void ShowsTheTextAfterTheFirstSeparator(string name, string shown)
        {
            Assert.Equal(shown, StrategyNameHelper.GetStrategyName(name));
        }
    }
}
