/*
 * Extend copies every key from each non-null source onto target, with later sources winning on
 * shared keys. Values are deep-cloned so the target does not share tokens with the sources, and
 * target itself is returned unchanged when it or sources is null.
 */
using Newtonsoft.Json.Linq;

namespace quant.Utils.RemoteLogs
{
    class Utils
    {
        public static JObject Extend(JObject target, params JObject[] sources)
        {
            if (null == target || null == sources) return target;
            foreach (var obj in sources)
            {
                if (null == obj) continue;
                foreach (var kv in obj)
                {
                    target[kv.Key] = kv.Value?.DeepClone();
                }
            }
            return target;
        }
    }
}
