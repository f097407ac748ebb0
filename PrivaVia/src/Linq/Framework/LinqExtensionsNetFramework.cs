/*
 * LINQ helpers: DistinctBy filters a sequence by a computed key, and the ToDictionary overloads
 * turn key/value pairs or 2-tuples into dictionaries, with or without a key comparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Linq.Framework
{
    public static class LinqExtensionsNetFramework
    {
        /// <summary>
        /// Lazy: keeps the first element seen for each key under the key type's default equality,
        /// evaluating the selector once per element.
        /// </summary>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            HashSet<TKey> seenKeys = new HashSet<TKey>();

            foreach (TSource element in source)
            {
                if (seenKeys.Add(keySelector.Invoke(element)))
                {
                    yield return element;
                }
            }
        }

        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> src) =>
            src.ToDictionary(EqualityComparer<TKey>.Default);
			
		/// <summary>
		/// Duplicate keys make Enumerable.ToDictionary throw ArgumentException.
		/// </summary>
		public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> src, IEqualityComparer<TKey> comparer) =>
            src.ToDictionary(kv => kv.Key, kv => kv.Value, comparer);

        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<(TKey, TValue)> src, IEqualityComparer<TKey> comparer) =>
            src.ToDictionary(t => t.Item1, t => t.Item2, comparer);

        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<(TKey, TValue)> src) =>
            src.ToDictionary(EqualityComparer<TKey>.Default);
    }
}
