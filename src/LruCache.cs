using System.Collections.Generic;

namespace Taldavex
{
    /// <summary>
    /// Keeps at most capacity entries, dropping the least recently used one.
    /// </summary>
    public class LruCache<K, V>
    {
        private readonly int Capacity;
        private readonly Dictionary<K, LinkedListNode<KeyValuePair<K, V>>> Nodes = new Dictionary<K, LinkedListNode<KeyValuePair<K, V>>>();
        // Most recently used first.
        private readonly LinkedList<KeyValuePair<K, V>> Order = new LinkedList<KeyValuePair<K, V>>();

        public LruCache(int capacity)
        {
            Capacity = capacity;
        }

        /// <summary>
        /// A hit counts as a use; key is set to the stored key.
        /// </summary>
        public bool Find(ref K key, out V value)
        {
            LinkedListNode<KeyValuePair<K, V>> node;
            if (!Nodes.TryGetValue(key, out node))
            {
                value = default(V);
                return false;
            }

            Order.Remove(node);
            Order.AddFirst(node);
            key = node.Value.Key;
            value = node.Value.Value;
            return true;
        }

        public V this[K key]
        {
            set
            {
                Remove(key);
                Nodes[key] = Order.AddFirst(new KeyValuePair<K, V>(key, value));

                if (Nodes.Count > Capacity)
                    Remove(Order.Last.Value.Key);
            }
        }

        public void Remove(K key)
        {
            LinkedListNode<KeyValuePair<K, V>> node;
            if (Nodes.TryGetValue(key, out node))
            {
                Nodes.Remove(key);
                Order.Remove(node);
            }
        }
    }
}
