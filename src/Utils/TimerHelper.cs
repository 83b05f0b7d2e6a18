using System;
using System.Collections.Generic;
using System.Threading;

namespace quant.Utils
{
    /// <summary>
    /// 仿照JavaScript的定时器。回调默认在线程池线程上执行，isInMainThread为true时在UI线程上执行。
    /// </summary>
    static class TimerHelper
    {
        private static readonly Dictionary<int, Timer> timerById = new Dictionary<int, Timer>();
        private static readonly object timerLock = new object();
        private static int lastId = 0;    // id从1开始，0表示没有定时器

        // millesecond毫秒后执行一次handler
        public static void SetTimeout(Action handler, int millesecond, bool isInMainThread = false)
        {
            StartTimer((id) =>
            {
                StopTimer(id);
                Run(handler, isInMainThread);
            }, millesecond, Timeout.Infinite);
        }

        // 每隔millesecond毫秒执行一次handler，返回用于ClearInterval的id
        public static int SetInterval(Action handler, int millesecond, bool isInMainThread = false)
        {
            return StartTimer((id) =>
            {
                Run(handler, isInMainThread);
            }, millesecond, millesecond);
        }

        public static void ClearInterval(int id)
        {
            StopTimer(id);
        }

        // 每隔millesecond毫秒轮流执行intervalHandler和delayHandler，共times轮；isImmediate为true时第一次intervalHandler立即执行
        public static void SetIntervalForTimesInTurns(Action intervalHandler, Action delayHandler, int millesecond, int times, bool isImmediate = false, bool isInMainThread = false)
        {
            int count = 0;
            StartTimer((id) =>
            {
                int current = Interlocked.Increment(ref count);
                if (current > times * 2)
                {
                    return;
                }
                if (current == times * 2)
                {
                    StopTimer(id);
                }
                Run(current % 2 == 1 ? intervalHandler : delayHandler, isInMainThread);
            }, isImmediate ? 0 : millesecond, millesecond);
        }

        private static int StartTimer(Action<int> callback, int dueTime, int period)
        {
            lock (timerLock)
            {
                int id = ++lastId;
                // 先登记再启动，回调中的StopTimer总能找到自己
                Timer timer = new Timer((state) => callback(id));
                timerById[id] = timer;
                timer.Change(Math.Max(dueTime, 0), period);
                return id;
            }
        }

        private static void StopTimer(int id)
        {
            lock (timerLock)
            {
                if (timerById.TryGetValue(id, out Timer timer))
                {
                    timer.Dispose();
                    timerById.Remove(id);
                }
            }
        }

        private static void Run(Action handler, bool isInMainThread)
        {
            if (handler == null) { return; }
            if (isInMainThread)
            {
                RunInMainThread(handler);
            }
            else
            {
                handler();
            }
        }

        private static void RunInMainThread(Action handler)
        {
            System.Windows.Application.Current?.Dispatcher.Invoke(handler);
        }
    }
}
