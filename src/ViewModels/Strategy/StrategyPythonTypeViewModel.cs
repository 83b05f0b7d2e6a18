/*
 * Placeholder strategy view model for Python-type strategies: the constructor ignores its
 * argument, GenerateStrategy and GetRule return null, and the message and name handlers do
 * nothing.
 */
using quant.Models;
using quant.Utils;
using Newtonsoft.Json.Linq;
using quant.ViewModels.common;

namespace quant.ViewModels.Strategy
{
    class StrategyPythonTypeViewModel : StrategyViewModelBase
    {
        public StrategyPythonTypeViewModel(StrategyData strategy)
        {
        }

        public override StrategyData GenerateStrategy()
        {
            return null;
        }

        public override JToken GetRule()
        {
            return null;
        }

        public override void OnRecieveMessageByKey(string key)
        {
        }

        public override void SetNameAndDescription(string name, string description)
        {
        }
    }
}
