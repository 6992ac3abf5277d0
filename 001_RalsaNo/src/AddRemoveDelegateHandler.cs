/*
 * Keeps the subscribers of two events in hash sets and calls each one when CallAdd or CallRemove
 * runs, so a container can publish its adds and removes through it. Because sets are used,
 * subscribing the same delegate twice keeps one copy, and it runs once per call.
 */
using System;
using System.Collections.Generic;

namespace RalsaNo
{
    public class AddRemoveDelegateHandler<T>
    {
        public event Action<string, T> onItemAdded
        {
            add { addSubs.Add(value); }
            remove { addSubs.Remove(value); }
        }
        public event Action<string, T> onItemRemoved
        {
            add { removeSubs.Add(value); }
            remove { removeSubs.Remove(value); }
        }
        
        protected HashSet<Action<string, T>> addSubs = new HashSet<Action<string, T>>();
        protected HashSet<Action<string, T>> removeSubs = new HashSet<Action<string, T>>();

        public void CallAdd(string key, T obj)
        {
            foreach (Action<string, T> a in addSubs)
            {
                a(key, obj);
            }
        }
        
        public void CallRemove(string key, T obj)
        {
            foreach (Action<string, T> a in removeSubs)
            {
                a(key, obj);
            }
        }
    }
}
