using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Functional;
using PrivaVia.Linq;

namespace PrivaVia.Utility
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Like LINQ Except, this is a set operation: duplicates are removed from the result along
        /// with every element equal to element.
        /// </summary>
        public static IEnumerable<T> Except<T>(this IEnumerable<T> enumerable, T element) => enumerable.Except(element.AsSingleton());

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable) => enumerable == null || !enumerable.Any();

        /// <summary>Whether all the elements in the given enumerable are distinct.</summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="enumerable"></param>
        /// <returns></returns>
        public static bool ElementsDistinct<T>(this IEnumerable<T> enumerable)
        {
            if (enumerable == null) return true;
            // The sequence is enumerated twice, once by Count and once by Distinct.
            var count = enumerable.Count();
            return count < 2 || count == enumerable.Distinct().Count();
        }

        /// <summary>
        ///     Enumerables are null safe, or equal to an empty enumerable, and if both sequences are empty are equal.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <param name="comparer"></param>
        /// <returns></returns>
        public static bool NullSafeSequenceEquals<T>(
            this IEnumerable<T> first,
            IEnumerable<T> second,
            IEqualityComparer<T> comparer = null,
            bool nullEqualsEmpty = false)
        {
            // Two null sequences are equal here.
            if (ReferenceEquals(first, second)) return true;
            // With nullEqualsEmpty, a null sequence and an empty one compare equal.
            if (nullEqualsEmpty && first.IsNullOrEmpty() && second.IsNullOrEmpty()) return true;
            if (first == null || second == null) return false;
            return comparer == null ? first.SequenceEqual(second) : first.SequenceEqual(second, comparer);
        }

        public static IEnumerable<T> OrderByDescending<T>(this IEnumerable<T> enumerable) where T : IComparable<T> => enumerable.OrderByDescending(DelegateExtensions.IdFunc<T>);

        /// <summary>
        /// <paramref name="source"/> and <paramref name="target"/> are considered unordered equal if and only if
        /// <list type="bullet">
        /// <item><paramref name="source"/>.Length == <paramref name="target"/>.Length and</item>
        /// <item>foreach (var targetElement in <paramref name="target"/>) { Remove targetElement from <paramref name="source"/>.
        /// <i>Remove</i> only deletes <b>one matching</b> element. }
        /// </item>
        /// <item><paramref name="source"/>.Length == 0.</item>
        /// </list>
        /// Order of the elements does not matter.
        /// <para>Iterates over both <paramref name="source"/> and <paramref name="target"/> into a cache.</para>
        /// </summary>
        /// <remarks>
        /// UnorderedEquals has O(max(n,m)) running time, where n,m are the length of the arguments, respectively.
        /// </remarks>
        public static bool UnorderedEquals<T>(this IEnumerable<T> source, IEnumerable<T> target) => source.UnorderedEquals(target, t => t);

        /// <inheritdoc cref="UnorderedEquals{T}(IEnumerable{T},IEnumerable{T})"/>
        public static bool UnorderedEquals<T>(this ICollection<T> source, ICollection<T> target) => source.UnorderedEquals(target, t => t);

        /// <para>Warning: if <paramref name="selector"/> binds on a reusable iterator it will result in a verified error.
        /// The iterator will be pointing at the last accessed element.</para>
        /// <inheritdoc cref="UnorderedEquals{T}(IEnumerable{T},IEnumerable{T})"/>
        public static bool UnorderedEquals<TItem, TKey>(this IEnumerable<TItem> source, IEnumerable<TItem> target, Func<TItem, TKey> selector) => source.UnorderedEquals(target, selector, selector);
        /// <summary>
        /// Comparing counts first avoids building the cache when the sizes differ.
        /// </summary>
        public static bool UnorderedEquals<TItem, TKey>(this ICollection<TItem> source, ICollection<TItem> target, Func<TItem, TKey> selector) =>
            source.Count == target.Count && source.UnorderedEquals(target, selector, selector);

        /// <inheritdoc cref="UnorderedEquals{T}(IEnumerable{T},IEnumerable{T})"/>
        public static bool UnorderedEquals<T1, T2, TItem>(this IEnumerable<T1> source, IEnumerable<T2> target, Func<T1, TItem> sourceSelector, Func<T2, TItem> targetSelector)
        {
            // Exactly one null sequence means not equal.
            if (source == null ^ target == null) return false;
            if (source == null && target == null) return true;
            // The cache counts each source key, and each target key uses up one count. A null key
            // makes the dictionary throw. Example: [a,a,b] against [a,b,b] gives a:2 and b:1, and
            // the second b finds count 0, so the result is false.
            var cache = new Dictionary<TItem, int>();
            foreach (var sourceElement in source)
            {
                var item = sourceSelector(sourceElement);
                if (cache.ContainsKey(item))
                    cache[item]++;
                else
                    cache.Add(item, 1);
            }
            foreach (var targetElement in target)
            {
                var item = targetSelector(targetElement);
                if (cache.TryGetValue(item, out int count))
                {
                    if (count == 0)
                        return false;
                    cache[item]--;
                }
                else return false; // No cache for said element
            }

            // A leftover count means source had more of that key than target.
            return cache.Values.All(count => count == 0);
        }
    }
}
