/*
 * Function combinators. PartiallyApply fixes the first argument and returns a function of the
 * rest. Curry turns a two- or three-argument function into a chain of one-argument functions.
 */
using System;

namespace PrivaVia.Functional
{
    public static class HigherOrderExtensions
    {
        public static Func<T2, TResult> PartiallyApply<T1, T2, TResult>(this Func<T1, T2, TResult> func, T1 a)
            => b => func(a, b);

        public static Func<T2, T3, TResult> PartiallyApply<T1, T2, T3, TResult>(this Func<T1, T2, T3, TResult> func, T1 a)
            => (b, c) => func(a, b, c);

        public static Func<T2, T3, T4, TResult> PartiallyApply<T1, T2, T3, T4, TResult>(this Func<T1, T2, T3, T4, TResult> func, T1 a)
            => (b, c, d) => func(a, b, c, d);

        public static Func<TIn1, Func<TIn2, TOut>> Curry<TIn1, TIn2, TOut>(this Func<TIn1, TIn2, TOut> func)
            => a => b => func(a, b);

        public static Func<TIn1, Func<TIn2, Func<TIn3, TOut>>> Curry<TIn1, TIn2, TIn3, TOut>(this Func<TIn1, TIn2, TIn3, TOut> func)
            => a => b => c => func(a, b, c);

        /// <summary>
        /// Applies func repeatedly until the output Equals its input, then returns that value. For
        /// example, 8 with x =&gt; x / 2 goes 8, 4, 2, 1, 0, 0 and returns 0. It loops forever if
        /// no fixed point is reached.
        /// </summary>
        public static T FixedPoint<T>(this T value, Func<T, T> func)
        {
            T old;
            T current = value;
            do
            {
                old = current;
                current = func(old);
            }
            while (!current.Equals(old));
            return old;
        }


    }
}
