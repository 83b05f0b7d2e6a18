/*
 * Static front for one shared EventManager. Init must run before any other call, and SendEvent and
 * the helpers throw until it has. Session start records a start time and session end reports the
 * seconds since then. Every helper sets "_forceSend", so each one posts at once together with
 * whatever is buffered.
 */
using Newtonsoft.Json.Linq;
using quant.Models;
using System;

namespace quant.Utils.RemoteLogs
{
    class LogService
    {
        private static EventManager eventManager;
        /// <summary>
        /// Milliseconds at the last session start. If an end event is sent without a start, the
        /// duration is measured from zero.
        /// </summary>
        private static double startTime = 0;

        public static void Init(EventOptions options)
        {
            eventManager = new EventManager(options);
        }

        public static void SendEvent(JObject ev, Action<bool, object> callback = null)
        {
            if (null == eventManager) throw new Exception("调用FeedEvent之前必须执行Init方法进行初始化！");
            eventManager.FeedEventAsync(ev, callback);
        }

        public static void SendSessionStartEvent()
        {
            startTime = DateTimeHelper.GetCurrentTimeInMilliseconds();
            var ev = new JObject
            {
                { "name", "session_start" },
                { "user_id", User.GetInstance()?.UserId ?? 0 },
                { "_default", true },
                { "_forceSend", true }
            };
            SendEvent(ev);
        }

        public static void SendSessionEndEvent(Action<bool, object> callback = null)
        {
            var ev = new JObject
            {
                { "name", "session_end" },
                { "user_id", User.GetInstance()?.UserId ?? 0 },
                { "duration", (DateTimeHelper.GetCurrentTimeInMilliseconds() - startTime) / 1000 },
                { "_default", true },
                { "_forceSend", true }
            };
            SendEvent(ev, callback);
        }

        public static void SendExceptionEvent(Exception e)
        {
            SendEvent(Uncaught.CreateExceptionEvent(e));
        }

        public static EventManager GetService()
        {
            if (null == eventManager)
                throw new Exception("调用FeedEvent之前必须执行Init方法进行初始化！");
            return eventManager;
        }
    }
}
