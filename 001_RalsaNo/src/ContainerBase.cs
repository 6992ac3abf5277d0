/*
 * Base for containers whose add and remove events are stored in an AddRemoveDelegateHandler.
 * Subclasses raise the events through delegateHandler.CallAdd and CallRemove and supply the typed
 * enumerator, which the non-generic GetEnumerator reuses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    public abstract class ContainerBase<T> : IContainer<T> where T : IIdentifiable
    {
        public event Action<string, T> onItemAdded
        {
            add { delegateHandler.onItemAdded += value; }
            remove { delegateHandler.onItemAdded -= value; }
        }
        public event Action<string, T> onItemRemoved
        {
            add { delegateHandler.onItemRemoved += value; }
            remove { delegateHandler.onItemRemoved -= value; }
        }
        
        public abstract IEnumerator<T> GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        
        /// <summary>
        /// Holds the subscriber sets that both event accessors write to.
        /// </summary>
        protected AddRemoveDelegateHandler<T> delegateHandler = new AddRemoveDelegateHandler<T>();
    }
}
