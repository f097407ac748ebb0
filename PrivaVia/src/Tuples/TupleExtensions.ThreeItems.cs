/*
 * Three-item counterparts of the two-item helpers. Aggregate folds a value tuple into a state
 * tuple item by item, Map turns that into a two-argument function, and PipeInto spreads the items
 * into a three-parameter function.
 */
using System;

namespace PrivaVia.Tuples
{
    public static partial class TupleExtensions
    {
        public static Tuple<T1Res, T2Res, T3Res> Aggregate<T1Orig, T1Res, T2Orig, T2Res, T3Orig, T3Res>(
                Tuple<T1Res, T2Res, T3Res> state, 
                Tuple<T1Orig, T2Orig, T3Orig> value, 
                Func<T1Res, T1Orig, T1Res> func1, 
                Func<T2Res, T2Orig, T2Res> func2,
                Func<T3Res, T3Orig, T3Res> func3)
            => Tuple.Create(func1(state.Item1, value.Item1), func2(state.Item2, value.Item2), func3(state.Item3, value.Item3));

        /// <summary>
        /// The returned function has the (state, value) =&gt; state shape used by
        /// Enumerable.Aggregate. With three additions, state (1,2,3) and value (10,20,30) give
        /// (11,22,33).
        /// </summary>
        public static Func<Tuple<T1Res, T2Res, T3Res>, Tuple<T1Orig, T2Orig, T3Orig>, Tuple<T1Res, T2Res, T3Res>> Map<T1Orig, T1Res, T2Orig, T2Res, T3Orig, T3Res>(
                Func<T1Res, T1Orig, T1Res> func1, 
                Func<T2Res, T2Orig, T2Res> func2,
                Func<T3Res, T3Orig, T3Res> func3)
            => (Tuple<T1Res, T2Res, T3Res> state, Tuple<T1Orig, T2Orig, T3Orig> value) 
                    => Aggregate(state, value, func1, func2, func3);

        public static X PipeInto<T, U, V, X>(this Tuple<T, U, V> tuple, Func<T, U, V, X> func) => func(tuple.Item1, tuple.Item2, tuple.Item3);

    }
}
