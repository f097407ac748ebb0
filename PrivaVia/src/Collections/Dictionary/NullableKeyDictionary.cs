/*
 * Lets null serve as a key by wrapping every key in the NullableKey struct before it reaches an
 * inner Dictionary. That Dictionary rejects only null keys, and a struct is never null. Equality
 * and hashing of the wrapped keys come from the caller's comparer applied to KeyValue. Public
 * members map keys in through MapKey and map entries out through MapKvpBack, so callers handle
 * only plain K.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Comparison;
using PrivaVia.Linq;

namespace PrivaVia.Collections.Dictionary
{
    /// <summary>
    /// A struct wrapper that is never null itself. Implicit conversions in both directions let K
    /// and NullableKey&lt;K&gt; be used interchangeably.
    /// </summary>
    public struct NullableKey<K>
    {
        public K KeyValue { get; }

        public NullableKey(K keyValue)
        {
            KeyValue = keyValue;
        }

        public static implicit operator K(NullableKey<K> key) => key.KeyValue;

        public static implicit operator NullableKey<K> (K key) => new NullableKey<K>(key);
    }

    public class NullableKeyDictionary<K, V> : IReadOnlyDictionary<K, V>, IDictionary<K, V>
    {

        private readonly IDictionary<NullableKey<K>, V> Internal;

        public V this[K key]
        {
            get => Internal[MapKey(key)];
            set => Internal[MapKey(key)] = value;
        }

        /// <summary>
        /// Builds a fresh NullableKeyCollection over this dictionary on each access.
        /// </summary>
        public ICollection<K> Keys => new NullableKeyCollection<K,V>(this);

        IEnumerable<K> IReadOnlyDictionary<K, V>.Keys => Keys;

        public ICollection<V> Values => Internal.Values;

        IEnumerable<V> IReadOnlyDictionary<K, V>.Values => Values;

        /// <summary>
        /// This is LINQ's Count extension, which reads the ICollection Count property instead of
        /// enumerating.
        /// </summary>
        public int Count => Internal.Count();

        public bool IsReadOnly => false;

        public NullableKeyDictionary (IEqualityComparer<K> comparer)
        {
            // Compares wrappers by their KeyValue using the supplied comparer. Two wrappers of
            // equal keys therefore hit the same entry, and with the default comparer that includes
            // null keys.
            var kvmapComparer = EqualityComparers.FromValueSelectorAndEqualityComparer((NullableKey<K> k) => k.KeyValue, comparer);
            Internal = new Dictionary<NullableKey<K>, V> (kvmapComparer);
        }

        public NullableKeyDictionary() : this(EqualityComparer<K>.Default) { }

        public void Add(K key, V value) => Internal.Add(MapKey(key), value);

        public void Add(KeyValuePair<K, V> item) => Internal.Add(MapKvp(item));

        public void Clear() => Internal.Clear();

        /// <summary>
        /// The pair forms map only the key and defer to the inner dictionary's pair handling, so
        /// value matching follows its rules.
        /// </summary>
        public bool Contains(KeyValuePair<K, V> item) => Internal.Contains(MapKvp(item));

        public bool ContainsKey(K key) => Internal.ContainsKey(MapKey(key));

        public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex) => this.GenericCopyTo(Count, array, arrayIndex);

        public bool Remove(K key) => Internal.Remove(MapKey(key));

        public bool Remove(KeyValuePair<K, V> item) => Internal.Remove(MapKvp(item));

        public bool TryGetValue(K key, out V value) => Internal.TryGetValue(MapKey(key), out value);

        /// <summary>
        /// Unwraps each key on the way out, in the inner Dictionary's order.
        /// </summary>
        public IEnumerator<KeyValuePair<K, V>> GetEnumerator() => Internal.Select(MapKvpBack).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private NullableKey<K> MapKey(K key) => new NullableKey<K>(key);
        private KeyValuePair<NullableKey<K>, V> MapKvp(KeyValuePair<K, V> kvp) => new KeyValuePair<NullableKey<K>, V>(MapKey(kvp.Key), kvp.Value);
        private KeyValuePair<K, V> MapKvpBack(KeyValuePair<NullableKey<K>, V> kvp) => new KeyValuePair<K,V>(kvp.Key.KeyValue, kvp.Value);
    }

}
