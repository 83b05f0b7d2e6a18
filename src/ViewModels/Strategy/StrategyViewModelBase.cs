/*
 * Abstract base for strategy view models; each must build a StrategyData, return its rule as JSON,
 * take keyed messages and accept a name and description.
 */
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Utils;
using quant.ViewModels.common;

namespace quant.ViewModels.Strategy
{
    abstract class StrategyViewModelBase : ViewModelBase, IMessageReciever
    {
        public abstract StrategyData GenerateStrategy();

        public abstract JToken GetRule();

        public abstract void OnRecieveMessageByKey(string key);

        public abstract void SetNameAndDescription(string name, string description);
    }
}
