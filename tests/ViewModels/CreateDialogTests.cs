/*
 * Checks which choices the strategy and indicator create dialogs let a user select, depending on
 * the signed-in user's purchased quant mode. SignIn replaces the shared user, so the class joins
 * the User collection.
 */
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.ViewModels.Indicator;
using quant.ViewModels.Strategy;
using Xunit;

namespace quant.Tests.ViewModels
{
    [Collection("User")]
    public class CreateDialogTests
    {
        // A user without an id is held in memory only; nothing is written to disk.
        private static void SignIn(string quantMode)
        {
            User.SetUser(JObject.Parse("{user: {name: 'tester'}, purchased: {quant_modes: [{name: '" + quantMode + "', expired_at: '2099-01-01T00:00:00.000Z'}]}}"));
        }

        [Fact]
        public void TheLimitedStrategyCanBeChosenFromVipLevelThreeOnly()
        {
            // The test expects quant.simu to allow the limited choice at index 1, replacing the
            // default at index 0, and quant.pro to disable it.
            SignIn("quant.simu");
            var dialog = new StrategyCreateDialogModel();
            dialog.SelectLimitsByKey.Execute("limited");
            Assert.True(dialog.Limits[1].IsSelected);
            Assert.False(dialog.Limits[0].IsSelected);

            SignIn("quant.pro");
            dialog = new StrategyCreateDialogModel();
            dialog.SelectLimitsByKey.Execute("limited");
            Assert.False(dialog.Limits[1].IsEnabled);
            Assert.False(dialog.Limits[1].IsSelected);
        }

        [Fact]
        public void TheIndicatorDialogKeepsPythonAndLimitedIndicatorsOut()
        {
            var dialog = new IndicatorCreateDialogModel();
            // Both keys are refused, so the second method and the second type stay unselected.
            dialog.SelectMethodByKey.Execute("code");
            dialog.SelectTypeByKey.Execute("limited");

            Assert.False(dialog.Methods[1].IsSelected);
            Assert.False(dialog.Types[1].IsSelected);
        }
    }
}
