/*
 * Presents an IContainer of a derived item type as an IContainer of its base type T. It re-raises
 * the wrapped container's add and remove events with the item typed as T. The constructor
 * subscribes to those events and Destroy unsubscribes, so Destroy must be called before the
 * adapter is dropped, or it keeps receiving events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    public class ContainerAdapter<ORIG, T> : IContainer<T> where ORIG : T where T : IIdentifiable
    {
        public IContainer<ORIG> Container { get; protected set; }

        public event Action<string, T> onItemAdded;
        public event Action<string, T> onItemRemoved;

        public ContainerAdapter(IContainer<ORIG> container)
        {
            Container = container;
            Container.onItemAdded += ItemAdded;
            Container.onItemRemoved += ItemRemoved;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return (IEnumerator<T>)Container.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Container.GetEnumerator();
        }

        public void Destroy()
        {
            Container.onItemAdded -= ItemAdded;
            Container.onItemRemoved -= ItemRemoved;
        }

        protected void ItemAdded(string key, ORIG o)
        {
            onItemAdded?.Invoke(key, o);
        }
        protected void ItemRemoved(string key, ORIG o)
        {
            onItemRemoved?.Invoke(key, o);
        }
    }
}
