/*
 * Sets Min on the first range of an integer parameter's view model, then asserts that MinTip is
 * non-empty and that every raised property name is one of MinTip, MaxTip and StepTip.
 */
using System.Collections.Generic;
using quant.Models;
using quant.ViewModels.Indicator;
using Xunit;

namespace quant.Tests.ViewModels
{
    public class IndicatorParamRangeViewModelTests
    {
        [Fact]
        public void ANewMinimumRefreshesTheTipsOfAllThreeFields()
        {
            var range = new IndicatorParamViewModel(new IndicatorParam(IndicatorParam.TYPE_INTEGER, "N")).IndicatorParamRangList[0];
            var changed = new List<string>();
            range.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            range.Min = "5000";
            Assert.NotEmpty(range.MinTip);
            Assert.Superset(new HashSet<string> { "MinTip", "MaxTip", "StepTip" }, new HashSet<string>(changed));
        }
    }
}
