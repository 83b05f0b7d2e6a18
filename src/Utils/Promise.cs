/*
 * Gives a JavaScript-style promise: the constructor runs the supplied action at once, handing it
 * resolve and reject delegates that store the outcome, switch the state and fire whatever
 * callbacks Then has registered. Then stores one set of success, error and finally callbacks and
 * runs them at once if the outcome is already known, so callbacks fire whether they are attached
 * before or after settling. After firing, the callbacks are cleared. All combines a list of
 * promises through a PromisesData counter that resolves with the results in input order, or
 * rejects with the first error.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace quant.Utils
{
    class Promise<DataType, ErrorType>
    {
        // 参考https://zh.javascript.info/promise-basics
        enum STATE { PENDING, RESOLVED, REJECTED }

        /// <summary>
        /// Starts as PENDING; the resolve and reject delegates move it to RESOLVED or REJECTED, and
        /// Then checks it to decide whether to fire at once.
        /// </summary>
        private STATE state;
        private DataType resolveData;
        private ErrorType rejectData;
        private Action<DataType> resolve;
        private Action<ErrorType> reject;

        /// <summary>
        /// Only one set is held: a later Then call replaces callbacks from an earlier call that
        /// have not fired yet.
        /// </summary>
        private Action<DataType> successCallback;
        private Action<ErrorType> errorCallback;
        private Action<object> finallyCallback;

        public static Promise<List<DataType>, ErrorType> All(List<Promise<DataType, ErrorType>> promises)
        {
            return new Promise<List<DataType>, ErrorType>((resolve, reject) =>
            {
                PromisesData pd = new PromisesData(promises.Count, resolve, reject);
                for (int i = 0; i < promises.Count; i++)
                {
                    // Copies the loop variable so each callback keeps its own slot; a for-loop
                    // variable is shared, so capturing i directly would give every callback its
                    // final value.
                    var index = i;
                    promises[i].Then((data) =>
                    {
                        pd.Resolve(data, index);
                    }, (error) =>
                    {
                        pd.Reject(error);
                    });
                }
            });
        }

        /// <summary>
        /// Shared counter for All that fills results by index and calls the outer resolve once
        /// every slot is set. Example with three promises settling in the order 2, 0, 1:
        /// resolvedCount goes 1, 2, 3, and the third call resolves with [d0, d1, d2].
        /// </summary>
        private class PromisesData
        {
            private int count;
            private int resolvedCount;
            private Action<List<DataType>> resolveAction;
            private Action<ErrorType> rejectAction;
            DataType[] resolvedDataArray;

            public PromisesData(int promiseCount, Action<List<DataType>> resolveAction, Action<ErrorType> rejectAction)
            {
                resolvedCount = 0;
                this.count = promiseCount;
                this.resolveAction = resolveAction;
                this.rejectAction = rejectAction;
                this.resolvedDataArray = new DataType[promiseCount];

                // With no promises no Resolve call would ever arrive, so the combined promise
                // resolves here with an empty list.
                if (promiseCount <= 0)
                {
                    this.resolveAction(new List<DataType>());
                    this.Clear();
                }
            }

            public void Resolve(DataType data, int index)
            {
                // A null array means Clear has already run after completion or a rejection, so
                // late results are dropped.
                if (resolvedDataArray == null)
                {
                    return;
                }
                resolvedDataArray[index] = data;
                resolvedCount++;

                if (resolvedCount == count)
                {
                    resolveAction(resolvedDataArray.ToList());
                    Clear();
                }
            }

            public void Reject(ErrorType error)
            {
                // The null check lets only the first rejection through, because Clear then blanks
                // both actions.
                rejectAction?.Invoke(error);
                Clear();
            }

            public void Clear()
            {
                this.resolveAction = null;
                this.rejectAction = null;
                this.resolvedDataArray = null;
            }
        }

        public Promise(Action<Action<DataType>, Action<ErrorType>> act)
        {
            this.state = STATE.PENDING;
            this.resolve = (DataType data) =>
            {
                resolveData = data;
                this.state = STATE.RESOLVED;
                OnSuccess();
            };

            this.reject = (ErrorType error) =>
            {
                rejectData = error;
                this.state = STATE.REJECTED;
                OnError();
            };

            // Runs synchronously inside the constructor; if the action settles at once, the state
            // is already final when Then is called, and Then fires the callbacks itself.
            act(this.resolve, this.reject);
        }

        // finallyCallback会接收到resolveData和rejectData
        public Promise<DataType, ErrorType> Then(Action<DataType> successCallback = null, Action<ErrorType> errorCallback = null, Action<object> finallyCallback = null)
        {
            this.successCallback = successCallback;
            this.errorCallback = errorCallback;
            this.finallyCallback = finallyCallback;

            if (state == STATE.RESOLVED)
            {
                this.OnSuccess();
            }
            else if (state == STATE.REJECTED)
            {
                this.OnError();
            }

            // Returns the same instance, not a new promise, so chained Then calls replace
            // callbacks rather than add to them.
            return this;
        }

        private void OnSuccess()
        {
            this.successCallback?.Invoke(this.resolveData);
            // Runs after the success callback, so it sees any effects of it.
            finallyCallback?.Invoke(resolveData);
            this.ClearCallbacks();
        }


        private void OnError()
        {
            this.errorCallback?.Invoke(this.rejectData);
            finallyCallback?.Invoke(rejectData);
            this.ClearCallbacks();
        }

        private void ClearCallbacks()
        {
            this.successCallback = null;
            this.errorCallback = null;
            this.finallyCallback = null;
        }
    }

    /// <summary>
    /// Shorthand for a promise whose value and error are both plain objects.
    /// </summary>
    class Promise : Promise<object, object>
    {
        public Promise(Action<Action<object>, Action<object>> act) : base(act) { }
    }
}
