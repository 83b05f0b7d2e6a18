/*
 * Turns an exception into a "cs_exception" event that carries its message, source and stack. The
 * event has column and line fixed at zero and flags that make EventManager post it at once. A null
 * exception gives an empty object, which EventManager still buffers with a time field.
 */
using Newtonsoft.Json.Linq;
using System;

namespace quant.Utils.RemoteLogs
{
    class Uncaught
    {
        public static JObject CreateExceptionEvent(Exception e)
        {
            if (null == e)
                return new JObject();
            var ev = new JObject
            {
                { "name", "cs_exception" },
                { "message", e.Message },
                { "src", e.Source },
                { "stack", e.StackTrace },
                { "column", 0 },
                { "line", 0 },
                { "_default", true },
                { "_forceSend", true }
            };
            return ev;

        }
    }
}
