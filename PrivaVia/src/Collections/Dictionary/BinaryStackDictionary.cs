using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Collections.Dictionary
{
    /// <summary>
    /// Read-only view of Top over Bottom: a key in both layers reads from Top and is enumerated
    /// once. Both layers are kept by reference, so later changes to them show through.
    /// </summary>
    public class BinaryStackDictionary<K, V> : IReadOnlyDictionary<K, V>
    {
        private readonly IReadOnlyDictionary<K, V> Top;
        private readonly IReadOnlyDictionary<K, V> Bottom;

        public BinaryStackDictionary(IReadOnlyDictionary<K, V> top, IReadOnlyDictionary<K, V> bottom)
        {
            Top = top ?? new Dictionary<K, V>();
            Bottom = bottom ?? new Dictionary<K, V>();
        }

        public V this[K key] => TryGetValue(key, out V value) ? value : throw new KeyNotFoundException(key?.ToString());

        public IEnumerable<K> Keys => this.Select(kv => kv.Key);

        public IEnumerable<V> Values => this.Select(kv => kv.Value);

        public int Count => Top.Count + Bottom.Keys.Count(k => !Top.ContainsKey(k));

        public bool ContainsKey(K key) => Top.ContainsKey(key) || Bottom.ContainsKey(key);

        public bool TryGetValue(K key, out V value) => Top.TryGetValue(key, out value) || Bottom.TryGetValue(key, out value);

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator() => Top.Concat(Bottom.Where(kv => !Top.ContainsKey(kv.Key))).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
