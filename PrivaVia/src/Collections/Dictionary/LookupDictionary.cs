/*
 * Groups several values under each key in a Dictionary of Lists, and exposes the same data as an
 * ILookup and as read-only dictionaries whose values are either IReadOnlyCollection or
 * IEnumerable. Add appends to a key's list and creates the list for the first value; Remove drops
 * a key together with all its values. Readers receive the stored List itself, so they see later
 * additions to the same key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Linq;

namespace PrivaVia.Collections.Dictionary
{
    public class LookupDictionary<Key,Value> : ILookup<Key, Value>, IReadOnlyDictionary<Key, IReadOnlyCollection<Value>>,
        IReadOnlyDictionary<Key, IEnumerable<Value>>
    {
        private readonly Dictionary<Key, List<Value>> _dictionary;

        /// <summary>
        /// Counts keys, not values: two values under one key give 1.
        /// </summary>
        public int Count => _dictionary.Count;

        public IEnumerable<Key> Keys => _dictionary.Keys;

        public IEnumerable<IReadOnlyCollection<Value>> Values => _dictionary.Values;

        IEnumerable<IEnumerable<Value>> IReadOnlyDictionary<Key, IEnumerable<Value>>.Values => Values;

        public IReadOnlyCollection<Value> this[Key key]
        {
            get
            {
                // A missing key yields a new empty array rather than throwing, which matches how
                // LINQ's Lookup answers a missing key.
                if (!_dictionary.TryGetValue(key, out var value))
                {
                    return new Value[0];
                }
                return value;
            }
        }

        IEnumerable<Value> ILookup<Key, Value>.this[Key key] => this[key];

        IEnumerable<Value> IReadOnlyDictionary<Key, IEnumerable<Value>>.this[Key key] => this[key];

        public LookupDictionary(IEqualityComparer<Key> keyComparer)
        {
            // The comparer decides which keys share a list. The parameterless constructor uses the
            // default comparer.
            _dictionary = new Dictionary<Key, List<Value>>(keyComparer);
        }
        public LookupDictionary() : this(EqualityComparer<Key>.Default) { }

        public void Add(Key key, Value value)
        {
            // An existing list grows; otherwise a one-element list is created. As a result, any
            // key that is present always has at least one value.
            if (_dictionary.TryGetValue(key, out var values))
                values.Add(value);
            else
                _dictionary.Add(key, new List<Value> { value });
        }

        public bool Remove(Key key) => _dictionary.Remove(key);

        public void Clear() => _dictionary.Clear();

        bool ILookup<Key, Value>.Contains(Key key) => ContainsKey(key);

        public bool ContainsKey(Key key) => _dictionary.ContainsKey(key);

        public bool TryGetValue(Key key, out IReadOnlyCollection<Value> value)
        {
            if (_dictionary.TryGetValue(key, out var values))
            {
                value = values;
                return true;
            }
            // Outputs an empty array even when returning false, so callers never receive null.
            value = new Value[0];
            return false;
        }

        bool IReadOnlyDictionary<Key, IEnumerable<Value>>.TryGetValue(Key key, out IEnumerable<Value> value)
        {
            // Delegates to the typed TryGetValue. Because IReadOnlyCollection is an IEnumerable,
            // the result passes through unchanged.
            var ret = TryGetValue(key, out var r);
            value = r;
            return ret;
        }

        public ILookup<Key, Value> AsLookup() => this;

        /// <summary>
        /// Each enumeration wraps every key and its live list in a new SimpleGrouping, and order
        /// follows the inner Dictionary.
        /// </summary>
        public IEnumerator<IGrouping<Key, Value>> GetEnumerator()
            => _dictionary.Select(kvp => (IGrouping<Key, Value>)new SimpleGrouping<Key, Value>(kvp.Key, kvp.Value)).GetEnumerator();

        IEnumerator<KeyValuePair<Key, IReadOnlyCollection<Value>>> IEnumerable<KeyValuePair<Key, IReadOnlyCollection<Value>>>.GetEnumerator()
            => _dictionary.Select(kvp => new KeyValuePair<Key, IReadOnlyCollection<Value>>(kvp.Key, kvp.Value))
                .GetEnumerator();


        IEnumerator<KeyValuePair<Key, IEnumerable<Value>>> IEnumerable<KeyValuePair<Key, IEnumerable<Value>>>.GetEnumerator()
            => _dictionary.Select(kvp => new KeyValuePair<Key, IEnumerable<Value>>(kvp.Key, kvp.Value))
                .GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
