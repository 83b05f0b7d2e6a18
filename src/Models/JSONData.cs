/*
 * Abstract base for JSON-serializable models; ToString returns the text of ToJSON() with type 0.
 */
using Newtonsoft.Json.Linq;

namespace quant.Models
{
    abstract class JSONData
    {
        public abstract JToken ToJSON(int type = 0);

        public override string ToString()
        {
            return ToJSON().ToString();
        }
    }
}
