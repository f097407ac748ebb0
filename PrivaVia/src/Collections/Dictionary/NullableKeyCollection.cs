/*
 * Live key view over a NullableKeyDictionary. Count, Contains and enumeration all read the wrapped
 * dictionary, so later changes show through. Add, Clear and Remove throw NotSupportedException.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Linq; // GenericCopyTo

namespace PrivaVia.Collections.Dictionary
{
    internal class NullableKeyCollection<K, V> : ICollection<K>
    {
        private readonly NullableKeyDictionary<K, V> Dictionary;

        public int Count => Dictionary.Count;

        public bool IsReadOnly => false;

        public NullableKeyCollection(NullableKeyDictionary<K, V> dictionary)
        {
            this.Dictionary = dictionary;
        }

        public void Add(K item) => throw new System.NotSupportedException();

        public void Clear() => throw new System.NotSupportedException();

        public bool Contains(K item) => Dictionary.ContainsKey(item);

        /// <summary>
        /// Delegates to the GenericCopyTo extension from PrivaVia.Linq, passing Count along with
        /// the destination array and start index.
        /// </summary>
        public void CopyTo(K[] array, int arrayIndex) => this.GenericCopyTo(Count, array, arrayIndex);

        public bool Remove(K item) => throw new System.NotSupportedException();

        /// <summary>
        /// Keys follow the dictionary's own enumeration order, projected from each key-value pair.
        /// </summary>
        public IEnumerator<K> GetEnumerator() => Dictionary.Select(kvp => kvp.Key).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
