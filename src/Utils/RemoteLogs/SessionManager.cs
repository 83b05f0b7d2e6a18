/*
 * Holds one session id per process, a new GUID made on first use and replaced by Reset;
 * EventManager stamps it on every posted batch.
 */
using System;

namespace quant.Utils.RemoteLogs
{
    class SessionManager
    {
        private static string sessionId;

        static SessionManager()
        {
            Reset();
        }

        public static string GetSessionId()
        {
            return sessionId;
        }

        public static void Reset()
        {
            sessionId = Guid.NewGuid().ToString();
        }
    }
}
