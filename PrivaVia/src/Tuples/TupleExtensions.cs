/*
 * Two-item tuple helpers that fold, spread, map and reshape tuples, plus builders that turn
 * per-item comparers or selectors into ones that work on whole tuples. Every helper returns a new
 * tuple or delegate and leaves its inputs unchanged.
 */
using System;
using System.Collections.Generic;

using PrivaVia.Comparison;

namespace PrivaVia.Tuples
{
    public static partial class TupleExtensions
    {
        /// <summary>
        /// Each result item comes only from the matching state and value items. With func1 =
        /// Math.Max and func2 = addition, state (3,5) and value (7,2) give (7,7).
        /// </summary>
        public static Tuple<T1Res, T2Res> Aggregate<T1Orig, T1Res, T2Orig, T2Res>(Tuple<T1Res, T2Res> state, Tuple<T1Orig, T2Orig> value, Func<T1Res, T1Orig, T1Res> func1, Func<T2Res, T2Orig, T2Res> func2)
            => Tuple.Create(func1(state.Item1, value.Item1), func2(state.Item2, value.Item2));

        public static Func<Tuple<T1Res, T2Res>, Tuple<T1Orig, T2Orig>, Tuple<T1Res, T2Res>> Map<T1Orig, T1Res, T2Orig, T2Res>(Func<T1Res, T1Orig, T1Res> func1, Func<T2Res, T2Orig, T2Res> func2)
            => (Tuple<T1Res, T2Res> state, Tuple<T1Orig, T2Orig> value) => Aggregate(state, value, func1, func2);


        public static V PipeInto<T, U, V>(this Tuple<T, U> tuple, Func<T, U, V> func)
            => func(tuple.Item1, tuple.Item2);

        public static void PipeInto<T, U>(this Tuple<T, U> tuple, Action<T, U> action)
            => action(tuple.Item1, tuple.Item2);

        public static Tuple<U, U> MapAll<T, U>(this Tuple<T, T> tuple, Func<T, U> mapper)
            => Tuple.Create(mapper(tuple.Item1), mapper(tuple.Item2));

        public static Tuple<T, U, V> Append<T, U, V>(this Tuple<T, U> tuple, V val)
            => Tuple.Create(tuple.Item1, tuple.Item2, val);

        public static Tuple<V, T, U> Prepend<T, U, V>(this Tuple<T, U> tuple, V val)
            => Tuple.Create(val, tuple.Item1, tuple.Item2);

        /// <summary>
        /// Two tuples are equal only when both comparers agree on their items. For the hash, item
        /// hashes 2 and 4 give (13 + 2) * 7 + 4 = 109.
        /// </summary>
        public static IEqualityComparer<Tuple<T, U>> CombineEqualityComparers<T, U>(IEqualityComparer<T> c1, IEqualityComparer<U> c2)
            => new DelegateEqualityComparer<Tuple<T, U>>(
                    (Tuple<T, U> t1, Tuple<T, U> t2) => c1.Equals(t1.Item1, t2.Item1) && c2.Equals(t1.Item2, t2.Item2),
                    (Tuple<T, U> t) => ((13 + c1.GetHashCode(t.Item1)) * 7) + c2.GetHashCode(t.Item2)
            );

        /// <summary>
        /// Both selectors run once on the same input for each call of the returned function.
        /// </summary>
        public static Func<T, Tuple<U, V>> CombineValueSelectors<T, U, V>(Func<T, U> f1, Func<T, V> f2)
            => (T t) => Tuple.Create(f1(t), f2(t));
    }
}
