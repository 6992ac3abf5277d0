// Stand-in of the Unity engine (not the engine): UnityEngine.Events — callback delegates and events that keep
// their listeners and call them in the order they were added.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Shared part of the events: the listener list. Listeners added at run time only (there is no inspector
    /// wiring in the stand-in).
    /// </summary>
    public abstract class UnityEventBase
    {
        private readonly List<System.Delegate> listeners = new List<System.Delegate>();

        protected void AddDelegate(System.Delegate call)
        {
            listeners.Add(call);
        }

        /// <summary>
        /// The listeners as they are when an invocation starts, so a listener may add or remove listeners while
        /// the event runs without changing that run.
        /// </summary>
        protected System.Delegate[] Snapshot()
        {
            return listeners.ToArray();
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }
    }

    [System.Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddDelegate(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in Snapshot())
            {
                call();
            }
        }
    }

    [System.Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddDelegate(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Snapshot())
            {
                call(arg0);
            }
        }
    }
}
