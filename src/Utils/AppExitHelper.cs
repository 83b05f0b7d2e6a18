/*
 * Keeps two static registries of shutdown callbacks: plain actions run by AppExit, and main-window
 * close guards run by MainWindowExit. Each registry pairs a list of unnamed callbacks with a
 * dictionary keyed by string, and the list is run before the dictionary.
 */
using System;
using System.Collections.Generic;

namespace quant.Utils
{
    class AppExitHelper
    {
        private static List<Action> appExitListeners = new List<Action>();
        /// <summary>
        /// Registering a key again replaces the earlier callback.
        /// </summary>
        private static Dictionary<String, Action> appExitListenersByKey = new Dictionary<String, Action>();

        public static void AddAppExitListener(Action callback)
        {
            appExitListeners.Add(callback);
        }

        /// <summary>
        /// Sets the first slot holding an equal delegate to null instead of removing it, so the
        /// list never shrinks; null slots are skipped when callbacks run.
        /// </summary>
        public static void RemoveAppExitListener(Action callback)
        {
            int index = -1;

            for (int i = 0; i < appExitListeners.Count; i++)
            {
                if (appExitListeners[i] == callback)
                {
                    index = i;
                    break;
                }
            }

            if (index > -1)
            {
                appExitListeners[index] = null;
            }
        }

        public static void AddAppExitListenerByKey(String key, Action callback)
        {
            appExitListenersByKey[key] = callback;
        }

        public static void RemoveAppExitListenerByKey(String key)
        {
            if (appExitListenersByKey.ContainsKey(key))
            {
                appExitListenersByKey.Remove(key);
            }
        }

        /// <summary>
        /// Runs the listed callbacks in registration order, then the keyed ones; an exception from
        /// any callback stops the rest.
        /// </summary>
        public static void AppExit()
        {
            foreach (Action callback in appExitListeners)
            {
                callback?.Invoke();
            }

            foreach (KeyValuePair<String, Action> pair in appExitListenersByKey)
            {
                pair.Value?.Invoke();
            }
        }

        /// <summary>
        /// Each guard receives the callback that closes the window and returns true to stop the
        /// close.
        /// </summary>
        private static List<Func<Action, bool>> mainWindowExitListeners = new List<Func<Action, bool>>();
        private static Dictionary<String, Func<Action, bool>> mainWindowExitListenersByKey = new Dictionary<String, Func<Action, bool>>();

        public static void AddMainWindowExitListener(Func<Action, bool> callback)
        {
            mainWindowExitListeners.Add(callback);
        }

        public static void RemoveMainWindowExitListener(Func<Action, bool> callback)
        {
            int index = -1;

            for (int i = 0; i < mainWindowExitListeners.Count; i++)
            {
                if (mainWindowExitListeners[i] == callback)
                {
                    index = i;
                    break;
                }
            }

            if (index > -1)
            {
                mainWindowExitListeners[index] = null;
            }
        }

        public static void AddMainWindowExitListenerByKey(String key, Func<Action, bool> callback)
        {
            mainWindowExitListenersByKey[key] = callback;
        }

        public static void RemoveMainWindowExitListenerByKey(String key)
        {
            if (mainWindowExitListenersByKey.ContainsKey(key))
            {
                mainWindowExitListenersByKey.Remove(key);
            }
        }

        /// <summary>
        /// Guards are asked in turn, list first; the first true stops the loop and is returned, so
        /// later guards are skipped. With no guard objecting, including none registered, the result
        /// is false.
        /// </summary>
        public static bool MainWindowExit(Action closeCallback)
        {
            bool prevent = false;

            foreach (Func<Action, bool> callback in mainWindowExitListeners)
            {
                if (callback != null)
                {
                    prevent = callback(closeCallback);

                    if (prevent)
                    {
                        return prevent;
                    }
                }
            }

            foreach (KeyValuePair<String, Func<Action, bool>> pair in mainWindowExitListenersByKey)
            {
                if (pair.Value != null)
                {
                    prevent = pair.Value(closeCallback);

                    if (prevent)
                    {
                        return prevent;
                    }
                }
            }

            return prevent;
        }
    }
}
