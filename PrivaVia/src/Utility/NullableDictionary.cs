using System.Collections.Generic;
using PrivaVia.Collections.Dictionary;

namespace PrivaVia.Utility
{
    /// <summary>
    /// Wraps a dictionary so that reading a missing or null key gives default(V) (null for
    /// reference types) instead of throwing.
    /// </summary>
    public class NullableDictionary<K, V> : DictionaryDecorator<K, V>, IReadOnlyDictionary<K, V>
    {
        public NullableDictionary(IDictionary<K, V> dictionary) : base(dictionary) { }

        public override V this[K key]
        {
            get => key != null && TryGetValue(key, out V value) ? value : default(V);
            set => base[key] = value;
        }

        IEnumerable<K> IReadOnlyDictionary<K, V>.Keys => Keys;
        IEnumerable<V> IReadOnlyDictionary<K, V>.Values => Values;
    }
}
