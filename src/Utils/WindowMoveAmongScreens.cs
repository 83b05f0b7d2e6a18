/*
 * Notifies callers when a WPF window moves from one monitor to another. Each registered window
 * gets a HandlerByWindow entry, which remembers its current screen and its handlers, and one
 * LocationChanged subscription. On every move the window's screen is looked up, and the handlers
 * run with (new, old) only when the device name differs. Removing a handler nulls its slot, and
 * the subscription and the entry are dropped once every slot is null.
 */
using System;
using System.Windows.Interop;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Forms;

namespace quant.Utils
{
    class WindowMoveAmongScreens
    {
        private static Dictionary<Window, HandlerByWindow> handlersByWindow = new Dictionary<Window, HandlerByWindow>();

        public static void AddWindowMoveToAnotherScreenHandler(Window window, Action<Screen, Screen> handler, bool execImmediately = false)
        {
            if (window == null || handler == null)
            {
                return;
            }

            // Only the first handler for a window subscribes to LocationChanged, so each move
            // raises one event per window, not one per handler.
            if (handlersByWindow.ContainsKey(window))
            {
                handlersByWindow[window].AddHandler(handler);
            }
            else
            {
                // The screen at registration time is the baseline that the first move is compared
                // against.
                handlersByWindow[window] = new HandlerByWindow(GetScreenByWindow(window), new List<Action<Screen, Screen>>() { handler });
                window.LocationChanged += Window_LocationChanged;
            }

            if (execImmediately)
            {
                // An immediate call passes null as the old screen.
                handler(GetScreenByWindow(window), null);
            }
        }

        public static void RemoveWindowMoveToAnotherScreenHandler(Window window, Action<Screen, Screen> handler)
        {
            if (window == null || handler == null)
            {
                return;
            }

            if (handlersByWindow.ContainsKey(window))
            {
                HandlerByWindow item = handlersByWindow[window];
                item.RemoveHandler(handler);
                if (item.IsEmpty())
                {
                    window.LocationChanged -= Window_LocationChanged;
                    handlersByWindow.Remove(window);
                }
            }
        }

        private static void Window_LocationChanged(object sender, EventArgs e)
        {
            Window window;
            if ((window = sender as Window) != null)
            {
                // The entry exists here because the event is unsubscribed whenever the entry is
                // removed.
                handlersByWindow[window].Exec(GetScreenByWindow(window));
            }
        }

        private static Screen GetScreenByWindow(Window window)
        {
            // Maps the window's native handle to the monitor that the Forms API reports for it.
            return Screen.FromHandle(new WindowInteropHelper(window).Handle);
        }

        internal class HandlerByWindow
        {
            private Screen screen;
            private List<Action<Screen, Screen>> handlers;

            public HandlerByWindow(Screen screen, List<Action<Screen, Screen>> handlers)
            {
                this.screen = screen;
                this.handlers = handlers;
            }

            public void Exec(Screen newScreen)
            {
                if (newScreen == null)
                {
                    return;
                }

                // A move within the same monitor does nothing; a null stored screen never compares
                // equal, so the handlers run.
                if (newScreen.DeviceName.Equals(screen?.DeviceName))
                {
                    return;
                }

                if (handlers == null)
                {
                    return;
                }

                for (int i = 0; i < handlers.Count; i++)
                {
                    handlers[i]?.Invoke(newScreen, screen);
                }

                // Updated after the handlers run, so each handler sees the screen being left as
                // its second argument.
                screen = newScreen;
            }

            public void AddHandler(Action<Screen, Screen> handler)
            {
                if (handlers == null)
                {
                    handlers = new List<Action<Screen, Screen>>();
                }
                handlers.Add(handler);
            }

            /// <summary>
            /// Clears the last matching slot instead of removing it, so indices stay stable if a
            /// handler removes itself while Exec is looping.
            /// </summary>
            public void RemoveHandler(Action<Screen, Screen> handler)
            {
                if (handlers == null)
                {
                    return;
                }

                int index = -1;
                for (int i = handlers.Count - 1; i >= 0; i--)
                {
                    if (handlers[i] == handler)
                    {
                        index = i;
                        break;
                    }
                }

                if (index != -1)
                {
                    handlers[index] = null;
                }
            }

            /// <summary>
            /// True when no list exists or every slot has been cleared.
            /// </summary>
            public bool IsEmpty()
            {
                if (handlers == null)
                {
                    return true;
                }

                foreach (Action<Screen, Screen> handler in handlers)
                {
                    if (handler != null)
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }
}
