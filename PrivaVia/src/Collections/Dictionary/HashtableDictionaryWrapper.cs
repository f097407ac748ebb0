/*
 * Adapts a non-generic Hashtable to the generic IDictionary and IReadOnlyDictionary interfaces,
 * storing keys and values as object and casting them back to K and V on the way out. The Hashtable
 * is the only store: Count, lookups and enumeration all read it live. The two nested collections
 * are read-only views that call back into the wrapper instead of holding entries. Generic
 * enumeration turns each DictionaryEntry into a KeyValuePair, and Keys, Values and CopyTo all
 * build on that enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PrivaVia.Linq;

namespace PrivaVia.Collections.Dictionary
{
    public class HashtableDictionaryWrapper<K, V> : IDictionary<K, V>,
        IReadOnlyDictionary<K, V>
    {

        /// <summary>
        /// Read-only key view returned by IDictionary.Keys. It keeps only the owning wrapper, so it
        /// reflects later changes, and every mutator throws NotSupportedException.
        /// </summary>
        private class KeyCollection : ICollection<K>
        {
            public HashtableDictionaryWrapper<K, V> This { get; }
            public int Count => This.Count;

            public bool IsReadOnly => true;

            public KeyCollection(HashtableDictionaryWrapper<K, V> t)
            {
                This = t;
            }

            public void Add(K item) => throw new NotSupportedException();

            public void Clear() => throw new NotSupportedException();

            /// <summary>
            /// Uses a hash lookup through the wrapper rather than scanning the keys.
            /// </summary>
            public bool Contains(K item) => This.ContainsKey(item);


            public void CopyTo(K[] array, int arrayIndex) => this.GenericCopyTo(Count, array, arrayIndex);

            public bool Remove(K item) => throw new NotSupportedException();

            public IEnumerator<K> GetEnumerator() => This.Keys.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>
        /// Value counterpart of KeyCollection. Its Contains and CopyTo walk the wrapper's value
        /// sequence, so both are linear in Count.
        /// </summary>
        private class ValueCollection : ICollection<V>
        {
            public HashtableDictionaryWrapper<K, V> This { get; }
            public int Count => This.Count;

            public bool IsReadOnly => true;

            public ValueCollection(HashtableDictionaryWrapper<K, V> t)
            {
                This = t;
            }

            public void Add(V item) => throw new NotSupportedException();

            public void Clear() => throw new NotSupportedException();

            public bool Contains(V item) => This.Values.Contains(item);


            public void CopyTo(V[] array, int arrayIndex) => This.Values.GenericCopyTo(Count, array, arrayIndex);

            public bool Remove(V item) => throw new NotSupportedException();

            public IEnumerator<V> GetEnumerator() => This.Values.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        public Hashtable Hashtable { get; }

        /// <summary>
        /// Public Keys and Values are lazy projections that re-read the Hashtable on every
        /// enumeration. The explicit IDictionary versions below build a fresh view object on each
        /// access.
        /// </summary>
        public IEnumerable<K> Keys => this.Select(kvp => kvp.Key);

        ICollection<K> IDictionary<K, V>.Keys => new KeyCollection(this);
        public IEnumerable<V> Values => this.Select(kvp => kvp.Value);

        ICollection<V> IDictionary<K, V>.Values => new ValueCollection(this);

        public int Count => Hashtable.Count;

        public bool IsReadOnly => false;

        public V this[K key]
        {
            // Hashtable returns null for a missing key instead of throwing, so for a
            // reference-type V this getter yields null where Dictionary would throw
            // KeyNotFoundException.
            get => (V)Hashtable[key];
            set => Hashtable[key] = value;
        }

        public HashtableDictionaryWrapper(Hashtable hastable)
        {
            this.Hashtable = hastable;
        }
        /// <summary>
        /// Hashtable.Add throws on a duplicate key, unlike the indexer setter, which overwrites.
        /// </summary>
        public void Add(K key, V value) => Hashtable.Add(key, value);

        public void Add(KeyValuePair<K, V> item) => Add(item.Key, item.Value);

        public bool ContainsKey(K key) => Hashtable.ContainsKey(key);
        public bool Remove(K key)
        {
            // Presence is checked first because Hashtable.Remove returns nothing. The result
            // reports whether an entry existed before removal.
            var res = Hashtable.ContainsKey(key);
            Hashtable.Remove(key);
            return res;
        }

        public bool Remove(KeyValuePair<K, V> item)
        {
            // Removes the entry only when both the key and the value match, with values compared
            // by object.Equals through Contains.
            if (Contains(item))
            {
                Hashtable.Remove(item.Key);
                return true;
            }
            return false;
        }


        public bool TryGetValue(K key, out V value)
        {
            // Checked first because the indexer alone cannot tell a missing key from a stored
            // null.
            if (Hashtable.ContainsKey(key))
            {
                value = (V)Hashtable[key];
                return true;
            }
            value = default;
            return false;
        }

        public void Clear() => Hashtable.Clear();

        public bool Contains(KeyValuePair<K, V> item) => TryGetValue(item.Key, out V value) && object.Equals(value, item.Value);

        public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex) => this.GenericCopyTo(Count, array, arrayIndex);

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            // Each key and value is cast as it is read, so an entry of another type throws
            // InvalidCastException during enumeration rather than at insertion. Changing the
            // Hashtable mid-loop makes its enumerator throw.
            foreach (DictionaryEntry kvp in Hashtable)
            {
                yield return new KeyValuePair<K, V> ((K)kvp.Key, (V)kvp.Value);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
