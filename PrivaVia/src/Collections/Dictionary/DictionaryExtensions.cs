/*
 * Extension helpers for dictionaries: read-only and value-mapped views, a lock-guarded get-or-add
 * for concurrent caches, Add overloads for tuples and pairs, scope stacking, a debug string and an
 * order-free content comparison. The view helpers wrap their source in another dictionary type
 * instead of filling a new dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Functional;

namespace PrivaVia.Collections.Dictionary
{
    public static class DictionaryExtensions
    {
        public static IReadOnlyDictionary<TKey, TValue> AsReadOnly<TKey, TValue>(this IDictionary<TKey, TValue> src)
        {
            // Returns the source itself when it already implements IReadOnlyDictionary, so the
            // result can still be cast back to a writable IDictionary. Otherwise it wraps the
            // source in ReadOnlyDictionary, which reflects later changes to the source.
            return (src as IReadOnlyDictionary<TKey, TValue>) ?? new System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>(src);
        }

        public static TVal GetOrAddWithTransformation<TKey, TVal>(this ConcurrentDictionary<TKey, TVal> staticConcurrentDictionary, TKey key, Func<TKey, TVal> transformation, object staticWriteLock)
        {

            // Lock-free fast path: on a hit, cachedResult is already set and is returned as is.
            if (staticConcurrentDictionary.TryGetValue(key, out var cachedResult))
            {
            }
            else
            {
                // A miss takes the caller's lock and checks again, so among callers sharing that
                // lock object, transformation runs at most once per key. The lock is held for
                // misses on every key, not just this one.
                lock (staticWriteLock)
                {
                    if (!staticConcurrentDictionary.TryGetValue(key, out cachedResult))
                    {
                        // The value is computed before GetOrAdd, which returns any value another
                        // writer added first. If transformation throws, nothing is stored and the
                        // exception propagates.
                        cachedResult = staticConcurrentDictionary.GetOrAdd(key, transformation(key));

                    }
                }

            }

            return cachedResult;
        }

        public static string ToDebugString<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            // With entries a=1 and b=2, the result is "{", "a=1,", "b=2" and "}", each on its own
            // line. An empty dictionary gives "{" and "}" with a blank line between them, and
            // entry order follows the dictionary's enumeration.
            return "{" + Environment.NewLine
                + string.Join($",{Environment.NewLine}", dictionary.Select(kv => kv.Key + "=" + kv.Value).ToArray())
                + Environment.NewLine + "}";
        }

        public static IReadOnlyDictionary<K, Vout> ValueMappedView<K, Vin, Vout>(this IReadOnlyDictionary<K, Vin> src, Func<K, Vin, Vout> map)
            => new ValueTransformerDictionaryDecorator<K, Vin, Vout>(src, map);

        public static IReadOnlyDictionary<K, Vout> ValueMappedView<K, Vin, Vout>(this IReadOnlyDictionary<K, Vin> src, Func<Vin, Vout> map)
            => new ValueTransformerDictionaryDecorator<K, Vin, Vout>(src, map);

        /// <summary>
        /// The tuple forms unpack to Add(key, value), so a duplicate key fails exactly as the
        /// target dictionary's own Add does.
        /// </summary>
        public static void Add<K, V>(this IDictionary<K, V> dict, (K k, V v) t) => dict.Add(t.k, t.v);

        public static void Add<K, V>(this IDictionary<K, V> dict, Tuple<K, V> t) => dict.Add(t.Item1, t.Item2);

        /// <summary>
        /// This resolves to the instance ICollection Add rather than recursing, because instance
        /// methods take precedence over extension methods.
        /// </summary>
        public static void Add<K, V>(this IDictionary<K, V> dict, KeyValuePair<K, V> t) => dict.Add(t);

        public static IReadOnlyDictionary<K, V> AddScope<K, V>(this IReadOnlyDictionary<K, V> bottom, IReadOnlyDictionary<K, V> top)
        {
            // The argument order flips: top is passed first and bottom second to
            // BinaryStackDictionary.
            return new BinaryStackDictionary<K, V>(top, bottom);
        }

        public static IReadOnlyDictionary<K, V> Cache<K,V>(this IReadOnlyDictionary<K,V> dict) => new ValueTransformerDictionaryDecorator<K, V, V> (dict, new MemoizedFunction<V, V>(DelegateExtensions.IdFunc<V>).Apply);

        public static bool ContentEquals<K, V> (this IDictionary<K, V> @this, IDictionary<K, V> other)
        {
            // The same reference, including both being null, counts as equal. The XOR on the next
            // line then rejects the case where exactly one side is null.
            if (@this == other) return true;
            if (@this == null ^ other == null) return false;
            if (@this.Count != other.Count) return false;
            // Equal counts plus every pair of this being found in other with an equal value proves
            // equality. Values compare with object.Equals, and keys use other's lookup. For
            // example, {a:1} against {a:2} passes the count check and fails on the value.
            return @this.All(pair => other.TryGetValue(pair.Key, out V val) && Equals(pair.Value, val));
        }


    }
}
