/*
 * Wraps another IDictionary and forwards every member to it unchanged. Each generic member is
 * virtual, so a subclass can override just the operations it wants to intercept while the rest
 * keep passing through. The wrapped dictionary holds all state, and the decorator adds none of its
 * own.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PrivaVia.Collections.Dictionary
{
    public class DictionaryDecorator<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// Holds all entries and is set once in the constructor. Changes made directly on this
        /// dictionary show through the decorator.
        /// </summary>
        private readonly IDictionary<TKey, TValue> InternalDictionary;

        public virtual TValue this[TKey key]
        {
            get => InternalDictionary[key];
            set => InternalDictionary[key] = value;
        }

        public virtual ICollection<TKey> Keys => InternalDictionary.Keys;

        public virtual ICollection<TValue> Values => InternalDictionary.Values;

        public virtual int Count => InternalDictionary.Count;

        public virtual bool IsReadOnly => InternalDictionary.IsReadOnly;

        public DictionaryDecorator(IDictionary<TKey, TValue> internalDictionary)
        {
            InternalDictionary = internalDictionary;
        }

        public virtual void Add(TKey key, TValue value) => InternalDictionary.Add(key, value);

        /// <summary>
        /// Forwards straight to the wrapped dictionary rather than through the virtual Add(key,
        /// value), so overriding one Add overload does not change the other.
        /// </summary>
        public virtual void Add(KeyValuePair<TKey, TValue> item) => InternalDictionary.Add(item);

        public virtual void Clear() => InternalDictionary.Clear();

        public virtual bool Contains(KeyValuePair<TKey, TValue> item) => InternalDictionary.Contains(item);

        public virtual bool ContainsKey(TKey key) => InternalDictionary.ContainsKey(key);

        public virtual void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => InternalDictionary.CopyTo(array, arrayIndex);

        public virtual IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => InternalDictionary.GetEnumerator();

        public virtual bool Remove(TKey key) => InternalDictionary.Remove(key);

        public virtual bool Remove(KeyValuePair<TKey, TValue> item) => InternalDictionary.Remove(item);

        public virtual bool TryGetValue(TKey key, out TValue value) => InternalDictionary.TryGetValue(key, out value);

        /// <summary>
        /// This member is not virtual: non-generic enumeration reads the wrapped dictionary
        /// directly, so an override of the generic GetEnumerator is not seen here.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() => InternalDictionary.GetEnumerator();
    }
}
