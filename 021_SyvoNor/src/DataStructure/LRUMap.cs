using System.Collections.Generic;

namespace SyvoNor.DataStructure
{
    /// <summary>
    /// A map bounded to a number of entries: adding beyond it drops the least recently used entry
    /// (Get and Put both count as use). Thread-safe.
    /// </summary>
    public class LRUMap<K, V>
    {
        private readonly int capacity;
        private readonly Dictionary<K, LinkedListNode<KeyValuePair<K, V>>> index = new Dictionary<K, LinkedListNode<KeyValuePair<K, V>>>();
        // Most recently used first.
        private readonly LinkedList<KeyValuePair<K, V>> order = new LinkedList<KeyValuePair<K, V>>();

        public LRUMap(int capacity)
        {
            Utils.Preconditions.CheckArgument(capacity > 0, "capacity must be positive");
            this.capacity = capacity;
        }

        public void Put(K key, V value)
        {
            lock (order)
            {
                if (index.TryGetValue(key, out LinkedListNode<KeyValuePair<K, V>> node))
                {
                    order.Remove(node);
                }
                else if (index.Count >= capacity)
                {
                    LinkedListNode<KeyValuePair<K, V>> eldest = order.Last;
                    order.RemoveLast();
                    index.Remove(eldest.Value.Key);
                }
                index[key] = order.AddFirst(new KeyValuePair<K, V>(key, value));
            }
        }

        /// <summary>
        /// The value, or default(V) when the key is absent.
        /// </summary>
        public V Get(K key)
        {
            lock (order)
            {
                if (!index.TryGetValue(key, out LinkedListNode<KeyValuePair<K, V>> node))
                {
                    return default(V);
                }
                order.Remove(node);
                order.AddFirst(node);
                return node.Value.Value;
            }
        }

        public bool Remove(K key)
        {
            lock (order)
            {
                if (!index.TryGetValue(key, out LinkedListNode<KeyValuePair<K, V>> node))
                {
                    return false;
                }
                order.Remove(node);
                return index.Remove(key);
            }
        }

        public void Clear()
        {
            lock (order)
            {
                index.Clear();
                order.Clear();
            }
        }

        /// <summary>
        /// Adds the values, most recently used first, to the given collection.
        /// </summary>
        public void CopyValuesTo(ICollection<V> target)
        {
            lock (order)
            {
                foreach (KeyValuePair<K, V> entry in order)
                {
                    target.Add(entry.Value);
                }
            }
        }
    }
}
