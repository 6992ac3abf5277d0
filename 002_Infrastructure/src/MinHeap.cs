using System;
using System.Collections.Generic;

namespace Infrastructure
{
    /// <summary>
    /// Priority queue of keys for shortest-path searches: ExtractMin takes the key with the
    /// lowest priority, and Update changes the priority of a key already queued. Each key may be
    /// queued once. Ties come out in no particular order.
    /// </summary>
    public class MinHeap<TKey, TPriority> where TPriority : IComparable<TPriority>
    {
        private readonly List<KeyValuePair<TKey, TPriority>> heap;
        private readonly Dictionary<TKey, int> indexOfKey;

        /// <summary>
        /// capacity is only the initial size; the heap grows past it.
        /// </summary>
        public MinHeap(int capacity)
        {
            heap = new List<KeyValuePair<TKey, TPriority>>(capacity);
            indexOfKey = new Dictionary<TKey, int>(capacity);
        }

        public int Count => heap.Count;

        public void Insert(TKey key, TPriority priority)
        {
            heap.Add(new KeyValuePair<TKey, TPriority>(key, priority));
            indexOfKey[key] = heap.Count - 1;
            SiftUp(heap.Count - 1);
        }

        /// <summary>
        /// Removes and returns the key with the lowest priority, with that priority.
        /// </summary>
        public KeyValuePair<TKey, TPriority> ExtractMin()
        {
            var min = heap[0];
            int last = heap.Count - 1;
            Swap(0, last);
            heap.RemoveAt(last);
            indexOfKey.Remove(min.Key);
            if (heap.Count > 0)
            {
                SiftDown(0);
            }
            return min;
        }

        /// <summary>
        /// Gives a queued key a new priority, higher or lower.
        /// </summary>
        public void Update(TKey key, TPriority priority)
        {
            int index = indexOfKey[key];
            int change = priority.CompareTo(heap[index].Value);
            heap[index] = new KeyValuePair<TKey, TPriority>(key, priority);
            if (change < 0)
            {
                SiftUp(index);
            }
            else if (change > 0)
            {
                SiftDown(index);
            }
        }

        private void SiftUp(int index)
        {
            while (index > 0)
            {
                int parent = (index - 1) / 2;
                if (heap[index].Value.CompareTo(heap[parent].Value) >= 0)
                {
                    break;
                }
                Swap(index, parent);
                index = parent;
            }
        }

        private void SiftDown(int index)
        {
            while (true)
            {
                int left = index * 2 + 1;
                int right = left + 1;
                int smallest = index;
                if (left < heap.Count && heap[left].Value.CompareTo(heap[smallest].Value) < 0)
                {
                    smallest = left;
                }
                if (right < heap.Count && heap[right].Value.CompareTo(heap[smallest].Value) < 0)
                {
                    smallest = right;
                }
                if (smallest == index)
                {
                    return;
                }
                Swap(index, smallest);
                index = smallest;
            }
        }

        private void Swap(int a, int b)
        {
            var temp = heap[a];
            heap[a] = heap[b];
            heap[b] = temp;
            indexOfKey[heap[a].Key] = a;
            indexOfKey[heap[b].Key] = b;
        }
    }
}
