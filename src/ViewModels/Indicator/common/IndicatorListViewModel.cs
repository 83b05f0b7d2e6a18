/*
 * Abstract base for indicator lists: subclasses refresh with no argument, from a type string or
 * from JSON data.
 */
using Newtonsoft.Json.Linq;

namespace quant.ViewModels.Indicator.common
{
    abstract class IndicatorListViewModel : ViewModelBase
    {
        protected IndicatorListViewModel()
        {
        }

        public abstract void Refresh();

        public abstract void Refresh(string type);

        public abstract void Refresh(JToken data);
    }
}
