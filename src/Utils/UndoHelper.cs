/*
 * Keeps a linear undo history of values of type T, with a pointer to the last applied entry, or -1
 * when there is none; Undo and Redo hand an entry to a caller-supplied action and move the
 * pointer.
 */
using System;
using System.Collections.Generic;

namespace quant.Utils
{
    class UndoHelper<T>
    {
        /// <summary>
        /// When set, the next PushAction call is dropped and the flag is cleared.
        /// </summary>
        protected bool isIgnoreOnce;
        protected int pointer;
        protected List<T> actions;

        public UndoHelper()
        {
            pointer = -1;  //第一次推入action之前是-1
            actions = new List<T>();
        }
        public void PushAction(T action)
        {
            if (this.isIgnoreOnce)
            {
                this.isIgnoreOnce = false;
                return;
            }
            // Pushing after undos discards the redo tail. Example: with [a, b, c] and pointer 0,
            // two entries are removed from index 1, then d is added, giving [a, d] and pointer 1.
            if (this.actions.Count > this.pointer + 1)
            {
                if (this.pointer == -1)
                {
                    this.actions.Clear();
                }
                else
                {
                    this.actions.RemoveRange(this.pointer + 1, this.actions.Count - 1 - this.pointer);
                }
            }
            this.actions.Add(action);
            this.pointer++;
        }
        public void Undo(Action<T> action)
        {
            if (this.pointer > -1)
            {
                try
                {
                    // The pointer moves back before the action runs, so it has moved even if the
                    // action throws.
                    action(this.actions[this.pointer--]);
                }
                catch (Exception e)
                {
                    Console.WriteLine("undo error: {0}", e);
                }
            }
        }
        public void Redo(Action<T> action)
        {
            if (this.pointer < this.actions.Count - 1)
            {
                try
                {
                    // Pre-increment: the entry after the pointer is reapplied and becomes the
                    // current one.
                    action(this.actions[++this.pointer]);
                }
                catch (Exception e)
                {
                    Console.WriteLine("redo error: {0}", e);
                }
            }
        }
        public void IgnoreOnce()
        {
            this.isIgnoreOnce = true;
        }
        public void Reset()
        {
            this.pointer = -1;  //第一次推入action之前是-1
            this.actions.Clear();
        }
    }

    class UndoHelper : UndoHelper<object> { }
}
