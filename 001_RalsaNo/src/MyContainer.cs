/*
 * Keeps identifiable objects in a serializable list in insertion order, allowing duplicates. Every
 * add, insert, remove and clear is reported through the base class's delegateHandler together with
 * the object's Key. Lookups by id scan the list and take the first match.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    [System.Serializable]
    public class MyContainer<T> : ContainerBase<T> where T : IIdentifiable
    {
        protected List<T> contents = new List<T>();

        public IEnumerable<T> Contents => contents;
        public int Count => contents.Count;

        public MyContainer()
        {
        }

        public MyContainer(IEnumerable<T> items)
        {
            Add(items);
        }

        public void Add(T obj)
        {
            contents.Add(obj);
            delegateHandler.CallAdd(obj.Key, obj);
        }

        public void Add(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                contents.Add(item);
                delegateHandler.CallAdd(item.Key, item);
            }
        }

        public void Insert(T obj, int position)
        {
            contents.Insert(position, obj);
            delegateHandler.CallAdd(obj.Key, obj);
        }

        public void Remove(T obj)
        {
            // List.Remove drops only the first equal element, and CallRemove runs whether or not
            // one was found.
            contents.Remove(obj);
            delegateHandler.CallRemove(obj.Key, obj);
        }
        
        public void Clear()
        {
            // The copy empties contents before any remove handler runs, and it keeps handlers that
            // change contents from disturbing the loop.
            var lst = new List<T>(contents);
            contents.Clear();
            foreach (T obj in lst)
            {
                delegateHandler.CallRemove(obj.Key, obj);
            }
        }

        public T GetById(string id)
        {
            // Returns default(T) when no element has that key.
            return contents.Find((obj) => obj.Key == id);
        }

        public bool ContainsKey(string id)
        {
            return contents.Find((obj) => obj.Key == id) != null;
        }

        public override IEnumerator<T> GetEnumerator()
        {
            return Contents.GetEnumerator();
        }
    }
}
