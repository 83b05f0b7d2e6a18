/*
 * Deduplicates asynchronous work by key, and PushTask returns a promise. While the key's entry is
 * younger than timeout milliseconds, a caller either gets its cached outcome at once or is queued
 * until the task settles. Otherwise the call queues itself, stores a new entry and starts
 * promiseFunction. When that promise settles, the entry is marked done, a timer is set to drop it
 * timeout milliseconds later, and every queued callback runs with the data or the error. All three
 * dictionaries are touched only under pushTaskLock.
 */
using System;
using System.Collections.Generic;

namespace quant.Utils
{
    static class TaskRestraint
    {
        /// <summary>
        /// One cache entry; its age counts from creation, which is when the task starts, not when
        /// it finishes.
        /// </summary>
        private class TaskData
        {
            private double cacheTime;

            /// <summary>
            /// Done marks a settled task; a non-null Error means failure, and otherwise Data is the
            /// result.
            /// </summary>
            public bool Done;
            public object Data;
            public object Error;

            public TaskData()
            {
                cacheTime = DateTimeHelper.GetCurrentTimeInMilliseconds();
            }

            public bool IsExpired(int timeout)
            {
                return DateTimeHelper.GetCurrentTimeInMilliseconds() - cacheTime > timeout;
            }
        }

        private static Dictionary<string, TaskData> cacheByKey = new Dictionary<string, TaskData>();
        /// <summary>
        /// Callbacks of every caller waiting on a key's running task, in arrival order;
        /// ExecAllActions removes both lists together.
        /// </summary>
        private static Dictionary<string, List<Action<object>>> resolveByKey = new Dictionary<string, List<Action<object>>>();
        private static Dictionary<string, List<Action<object>>> rejectByKey = new Dictionary<string, List<Action<object>>>();
        private static object pushTaskLock = new object();

        // 最近timeout毫秒内同一类型的请求只允许有一个，当成功或失败了以后，timeout毫秒内的数据将会返回同样的结果
        public static Promise<object, object> PushTask(string key, Func<Promise<object, object>> promiseFunction, int timeout = 5000)
        {
            if (timeout <= 0)
            {
                throw new Exception("timeout must be greater than 0");
            }

            return new Promise<object, object>((resolve, reject) =>
            {
                // The promise runs this action synchronously, so the lock is held on the caller's
                // thread while the cache is checked and the task is started.
                lock (pushTaskLock)
                {
                    TaskData cacheData = cacheByKey.ContainsKey(key) ? cacheByKey[key] : null;
                    // timeout毫秒内同一类型的请求只允许有一个
                    if (cacheData != null && !cacheData.IsExpired(timeout))
                    {
                        // Example with timeout 5000: a task starts at t=0 and settles at t=2000. A
                        // call at t=1000 is queued, a call at t=3000 gets the cached outcome here,
                        // and a call at t=6000 finds the entry expired and starts a new task.
                        if (cacheData.Done)
                        {
                            if (cacheData.Error != null)
                            {
                                reject(cacheData.Error);
                            }
                            else
                            {
                                resolve(cacheData.Data);
                            }
                        }
                        else
                        {
                            PushAction(key, resolve, reject);
                        }
                    }
                    else
                    { 
                        // timeout毫秒内同一类型的请求只允许有一个
                        PushAction(key, resolve, reject);

                        // The caller is queued before the task starts, so even a promise that
                        // settles synchronously inside Then finds this caller in the queue.
                        cacheByKey[key] = new TaskData();
                        // promiseFunction is called under the lock; Monitor locks are reentrant,
                        // so a promise that settles at once can take the lock again in these
                        // callbacks on the same thread.
                        promiseFunction().Then((data) =>
                        {
                            lock (pushTaskLock)
                            {
                                // Recreates the entry if it is gone, so the outcome always has a
                                // place to be stored.
                                if (!cacheByKey.ContainsKey(key)) 
                                {
                                    cacheByKey[key] = new TaskData();
                                }
                                cacheByKey[key].Data = data;
                            }
                        },
                        (error) =>
                        {
                            lock (pushTaskLock)
                            {
                                if (!cacheByKey.ContainsKey(key))
                                {
                                    cacheByKey[key] = new TaskData();
                                }
                                cacheByKey[key].Error = error;
                            }
                        },
                        (finallyData) =>
                        {
                            lock (pushTaskLock)
                            {
                                if (!cacheByKey.ContainsKey(key))
                                {
                                    cacheByKey[key] = new TaskData();
                                }
                                cacheByKey[key].Done = true;
                                // The cleanup timer starts only once the task is done, so the
                                // entry is removed timeout milliseconds after completion.
                                PushClearTaskByKey(key, timeout);
                            }
                            ExecAllActions(key);
                        });
                    }
                }
            });
        }

        private static void PushClearTaskByKey(string key, int timeout)
        {
            lock (pushTaskLock)
            {
                // Keeps the entry that is present now, so the timer removes only that entry; if an
                // expired entry has meanwhile been replaced by a new task, the newer entry is left
                // alone.
                TaskData taskData = cacheByKey.ContainsKey(key) ? cacheByKey[key] : null;
                TimerHelper.SetTimeout(() =>
                {
                    lock (pushTaskLock)
                    {
                        if (cacheByKey.ContainsKey(key) && cacheByKey[key] == taskData)
                        {
                            cacheByKey.Remove(key);
                        }
                    }
                }, timeout);
            }
        }

        private static void PushAction(string key, Action<object> resolve, Action<object> reject)
        {
            lock (pushTaskLock)
            {
                // 队列中没有这个key
                if (!resolveByKey.ContainsKey(key))
                {
                    resolveByKey[key] = new List<Action<object>>();
                }

                if (!rejectByKey.ContainsKey(key))
                {
                    rejectByKey[key] = new List<Action<object>>();
                }

                // The resolve and reject lists grow together, so the same position in each holds
                // one caller's pair.
                resolveByKey[key].Add(resolve);
                rejectByKey[key].Add(reject);
            }
        }

        /// <summary>
        /// Detaches both callback lists under the lock, so each queued callback runs once. It then
        /// calls either every reject with the error or every resolve with the data.
        /// </summary>
        private static void ExecAllActions(string key)
        {
            TaskData cacheData;
            List<Action<object>> rejects = null, resolves = null;
            lock (pushTaskLock)
            {
                cacheData = cacheByKey.ContainsKey(key) ? cacheByKey[key] : null;
                if (cacheData != null)
                {
                    // 按理这里不会出现key不存在的情况，除非ExecAllActions被执行了两次
                    rejects = rejectByKey[key];
                    resolves = resolveByKey[key];
                    rejectByKey.Remove(key);
                    resolveByKey.Remove(key);
                }
            }
            // The callbacks run outside the lock: one may wait for the UI thread while the UI
            // thread waits for the lock in PushTask.
            if (cacheData != null)
            {
                // 执行队列内的回调
                if (cacheData.Error != null)
                {
                    foreach (Action<object> reject in rejects)
                    {
                        reject(cacheData.Error);
                    }
                }
                else
                {
                    foreach (Action<object> resolve in resolves)
                    {
                        resolve(cacheData.Data);
                    }
                }
            }
        }
    }
}
