/*
 * Convenience overloads fill in defaults and forward to the TakeFirstNotThrows overloads taking
 * two or three type arguments; SequenceEqual accepts a plain comparison delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Comparison;

namespace PrivaVia.Linq
{
    public static partial class LinqTakeFirstNotThrowsExtensions
    {
        /// <summary>
        /// Fixes the caught type to Exception and passes defaultValue through unchanged.
        /// </summary>
        public static TReturn TakeFirstNotThrows<TReturn>(this IEnumerable<Func<TReturn>> source, TReturn defaultValue) =>
            source.TakeFirstNotThrows<TReturn, Exception>(defaultValue);
        /// <summary>
        /// Uses default(TReturn), such as null or 0, as the fallback value.
        /// </summary>
        public static TReturn TakeFirstNotThrows<TReturn, TException>(this IEnumerable<Func<TReturn>> source)
            where TException : Exception =>
            source.TakeFirstNotThrows<TReturn, TException>(default(TReturn));
        public static TReturn TakeFirstNotThrows<TReturn>(this IEnumerable<Func<TReturn>> source) =>
            source.TakeFirstNotThrows<TReturn, Exception>();
        public static TReturn TakeFirstNotThrows<TReturn, TExceptionCatch>(this IEnumerable<Func<TReturn>> source, Func<Exception> throwIfNoReturn)
            where TExceptionCatch : Exception =>
            source.TakeFirstNotThrows<TReturn, TExceptionCatch, Exception>(throwIfNoReturn);
        /// <summary>
        /// Fixes both exception type arguments to Exception and passes throwIfNoReturn through.
        /// </summary>
        public static TReturn TakeFirstNotThrows<TReturn>(this IEnumerable<Func<TReturn>> source, Func<Exception> throwIfNoReturn) =>
            source.TakeFirstNotThrows<TReturn, Exception, Exception>(throwIfNoReturn);
        /// <summary>
        /// The delegate is wrapped as an IEqualityComparer so Enumerable.SequenceEqual can compare
        /// element pairs with it in order.
        /// </summary>
        public static bool SequenceEqual<T>(this IEnumerable<T> fst, IEnumerable<T> snd, Func<T, T, bool> comparer) {
            return fst.SequenceEqual(snd, new DelegateEqualityComparer<T>(comparer, null));
        }
    }
}
