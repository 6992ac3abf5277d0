using System;
using System.Collections.Generic;

namespace Infrastructure
{
    /// <summary>
    /// Queues object adds and removes reported at any time (e.g. while a system is iterating its
    /// objects) and hands them to the add and remove handlers only when CallHandlers runs, in the
    /// order they were reported. An object removed before its add was handled is dropped without
    /// calling either handler.
    /// </summary>
    public class DelayedAddRegister<T>
    {
        private readonly Action<T> onAdd;
        private readonly Action<T> onRemove;
        private List<KeyValuePair<T, bool>> pending = new List<KeyValuePair<T, bool>>();

        public DelayedAddRegister(Action<T> onAdd, Action<T> onRemove)
        {
            this.onAdd = onAdd;
            this.onRemove = onRemove;
        }

        public void ObjectAdded(T obj)
        {
            pending.Add(new KeyValuePair<T, bool>(obj, true));
        }

        public void ObjectRemoved(T obj)
        {
            int pendingAdd = pending.FindLastIndex(x => x.Value && EqualityComparer<T>.Default.Equals(x.Key, obj));
            if (pendingAdd >= 0)
            {
                pending.RemoveAt(pendingAdd);
                return;
            }
            pending.Add(new KeyValuePair<T, bool>(obj, false));
        }

        /// <summary>
        /// Runs the handlers for everything queued so far. Adds and removes reported by the
        /// handlers themselves wait for the next call.
        /// </summary>
        public void CallHandlers()
        {
            if (pending.Count == 0)
            {
                return;
            }
            var toHandle = pending;
            pending = new List<KeyValuePair<T, bool>>();
            foreach (var change in toHandle)
            {
                if (change.Value)
                {
                    onAdd(change.Key);
                }
                else
                {
                    onRemove(change.Key);
                }
            }
        }
    }
}
