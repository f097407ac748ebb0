/*
 * Builds IComparer instances from delegates, dictionary lookups and key selectors, and adds
 * combinators that reverse a comparer or chain several so that later ones only break ties left by
 * earlier ones. Each result is made through Comparer<T>.Create around a lambda.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Functional;

namespace PrivaVia.Comparison
{
    public static class Comparers
    {
        public static IComparer<A> FromFunc<A>(Func<A, A, int> func) => Comparer<A>.Create(new Comparison<A>(func));

        public static IComparer<K> ByDictLookup<K, V>(this IReadOnlyDictionary<K, V> dict) where V : IComparable<V>
        {
            return Comparer<K>.Create((K v1, K v2) =>
            {
                bool has1 = dict.ContainsKey(v1), has2 = dict.ContainsKey(v2);
                // Keys missing from dict sort before keys that are present, and two missing keys
                // compare equal. Example: with dict {a:5}, comparing a to a missing b returns 1.
                if (!has1 || !has2)
                    return has1 == has2 ? 0 : (has1 ? 1 : -1);
                return dict[v1].CompareTo(dict[v2]);
            });
        }

        public static IComparer<T> FromValueSelector<T, U>(Func<T, U> valueSelector) where U : IComparable<U>
            => Comparer<T>.Create(
                    (T v1, T v2) => valueSelector(v1).CompareTo(valueSelector(v2))
                );
        
        public static Comparer<TOuter> FromNullableValueSelector<TOuter, TInner>(Func<TOuter, TInner?> valueSelector) where TInner : struct, IComparable<TInner>
            => Comparer<TOuter>.Create(((left, right) => Maps.Apply(left, valueSelector).CompareTo(Maps.Apply(right, valueSelector))));
        
        public static IComparer<T> FromValueSelectorAndComparer<T, U>(Func<T, U> valueSelector, Func<U, U, int> comparer)
            => Comparer<T>.Create((x, y) => comparer(valueSelector(x), valueSelector(y)));
        public static IComparer<T> FromValueSelectorAndComparer<T, U>(Func<T, U> valueSelector, IComparer<U> comparer)
            => FromValueSelectorAndComparer(valueSelector, comparer.Compare);

        public static IComparer<T> Reverse<T>(Func<T, T, int> comparer)
            => Comparer<T>.Create((x, y) => comparer(x, y) * -1);

        public static IComparer<T> Reverse<T>(this IComparer<T> comparer)
            => Reverse<T>(comparer.Compare);

        /// <summary>
        /// Second is consulted only when first reports a tie, for example ordering by last name and
        /// then by first name.
        /// </summary>
        public static IComparer<A> Then<A>(this IComparer<A> first, IComparer<A> second)
        {
            return Comparer<A>.Create((x, y) =>
            {
                var _1st = first.Compare(x, y);
                return _1st == 0 ? second.Compare(x, y) : _1st;
            });
        }

        /// <summary>
        /// Returns the first nonzero result in enumeration order; an empty collection makes every
        /// pair compare equal.
        /// </summary>
        public static IComparer<A> OrderByAll<A>(IReadOnlyCollection<IComparer<A>> comparers)
        {
            return Comparer<A>.Create((x, y) => {
                foreach(var comparer in comparers)
                {
                    var result = comparer.Compare(x, y);
                    if (result != 0)
                        return result;
                }
                return 0;
            });
            
        }
        /// <summary>
        /// Same rule as the collection overload; the params array is captured, so changing its
        /// elements later changes this comparer's results.
        /// </summary>
        public static IComparer<A> OrderByAll<A>(params IComparer<A>[] comparers)
        {
            return Comparer<A>.Create((x, y) =>
            {
                for (int i = 0; i < comparers.Length; i++)
                {
                    var result = comparers[i].Compare(x, y);
                    if (result != 0)
                        return result;
                }
                return 0;
            });

        }
    }
}
