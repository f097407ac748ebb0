/*
 * Supplies generic helpers for building and combining delegates: an identity function, null tests,
 * constant functions, composition, predicate combinators, conversion of actions into functions
 * that return UnitType, and memoizers. Multi-argument memoizers pack their arguments into a value
 * tuple and wrap a single-argument MemoizedFunction keyed on that tuple. Overloads that take
 * per-argument comparers first combine them into one tuple comparer through EqualityComparers,
 * then reuse the tuple-comparer overload.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Comparison;

namespace PrivaVia.Functional
{
    /// <summary>
    /// Functional extensions for <see cref="Delegate"/>
    /// </summary>
    public static class DelegateExtensions
    {
        /// <summary>
        /// Identity function. A lambda expression probably would be enough.
        /// </summary>
        public static TValue IdFunc<TValue>(TValue value) => value;
        /// <summary>
        /// For an unconstrained T, comparing with null is always false for a non-nullable value
        /// type, while a Nullable&lt;T&gt; without a value gives true.
        /// </summary>
        public static bool IsNull<TValue>(this TValue value) =>
          value == null;
        public static bool IsNotNull<TValue>(this TValue value) =>
          value != null;
        /// <summary>
        /// The closure captures the value once, so every call of the returned function yields that
        /// same value.
        /// </summary>
        public static Func<T> AsFunc<T>(this T value) => () => value;

        /// <summary>
        /// Composition of two functions <paramref name="f1"/> and <paramref name="f2"/>. The resulting function will 
        /// apply <paramref name="f1"/> and then immidiately apply <paramref name="f2"/> for its return result.
        /// </summary>
        /// <typeparam name="T">The type that the composition will accept</typeparam>
        /// <typeparam name="U">The type that <paramref name="f1"/> will return and <paramref name="f2"/> will take - the piping mechansim</typeparam>
        /// <typeparam name="V">The type that the resulting composition will return</typeparam>
        public static Func<T, V> Compose<T, U, V>(Func<T, U> f1, Func<U, V> f2) => v => f2(f1(v));
        public static Func<T, bool> Not<T>(this Func<T, bool> func) => t => !func(t);
        public static Func<T, bool> And<T>(this Func<T, bool> f1, Func<T, bool> f2) => t => f1(t) && f2(t);
        /// <summary>
        /// The sequence is enumerated again on every call, so later changes to a passed list are
        /// seen. All stops at the first false, and an empty sequence yields true.
        /// </summary>
        public static Func<T, bool> And<T>(IEnumerable<Func<T, bool>> fs) => t => fs.All(f => f(t));
        /// <summary>
        /// The cast sends the call to the IEnumerable overload. Without it, the array argument
        /// would bind to this same params method and recurse forever.
        /// </summary>
        public static Func<T, bool> And<T>(params Func<T, bool>[] fs) => And<T>((IEnumerable<Func<T, bool>>)fs);
        public static Func<T, bool> Or<T>(this Func<T, bool> f1, Func<T, bool> f2) => t => f1(t) || f2(t);
        /// <summary>
        /// Any stops at the first true, and an empty sequence yields false.
        /// </summary>
        public static Func<T, bool> Or<T>(IEnumerable<Func<T, bool>> fs) => t => fs.Any(f => f(t));
        public static Func<T, bool> Or<T>(params Func<T, bool>[] fs) => Or<T>((IEnumerable<Func<T, bool>>)fs);

        /// <summary>
        /// Runs the action and then returns the single UnitType value, so side-effecting code fits
        /// where a Func is required.
        /// </summary>
        public static Func<UnitType> ActionToUnitFunc(Action action)
          =>
            () =>
            {
                action();
                return UnitType.Value;
            };
        public static Func<A, UnitType> ActionToUnitFunc<A>(Action<A> action)
          =>
            a =>
            {
                action(a);
                return UnitType.Value;
            };
        public static Func<A, B, UnitType> ActionToUnitFunc<A, B>(Action<A, B> action)
          =>
            (a, b) =>
            {
                action(a, b);
                return UnitType.Value;
            };
        public static Func<A, B, C, UnitType> ActionToUnitFunc<A, B, C>(Action<A, B, C> action)
          =>
            (a, b, c) =>
            {
                action(a, b, c);
                return UnitType.Value;
            };
        public static Func<A, B, C, D, UnitType> ActionToUnitFunc<A, B, C, D>(Action<A, B, C, D> action)
          =>
            (a, b, c, d) =>
            {
                action(a, b, c, d);
                return UnitType.Value;
            };

        public static Func<A> Memoize<A>(Func<A> func)
        {
            // Lazy created this way runs func at most once, on the first call, even across
            // threads. Every later call returns the stored result.
            var lazy = new Lazy<A>(func);
            return () => lazy.Value;
        }

        public static Func<A, B> Memoize<A, B>(Func<A, B> func, IEqualityComparer<A> comparer) =>
          new MemoizedFunction<A, B>(func, comparer).Apply;

        public static Func<A, B> Memoize<A, B>(Func<A, B> func) =>
          Memoize(func, EqualityComparer<A>.Default);

        public static Func<A, B, C> Memoize<A, B, C>(Func<A, B, C> func, IEqualityComparer<(A, B)> comparer)
        {
            // Both arguments are packed into one value tuple, so the single-argument memoizer can
            // key its cache on the pair.
            var mem = new MemoizedFunction<(A, B), C>(t => func(t.Item1, t.Item2), comparer);
            return (a, b) => mem.Apply((a, b));
        }

        public static Func<A, B, C> Memoize<A, B, C>(Func<A, B, C> func, IEqualityComparer<A> comparerA, IEqualityComparer<B> comparerB) =>
          Memoize(func, EqualityComparers.AsValTupleComparer<A, B>(comparerA, comparerB));

        /// <summary>
        /// The default comparer for a value tuple compares each item with that item type's default
        /// equality.
        /// </summary>
        public static Func<A, B, C> Memoize<A, B, C>(Func<A, B, C> func) =>
          Memoize(func, EqualityComparer<(A, B)>.Default);

        public static Func<A, B, C, D> Memoize<A, B, C, D>(Func<A, B, C, D> func, IEqualityComparer<(A, B, C)> comparer)
        {
            var mem = new MemoizedFunction<(A, B, C), D>(t => func(t.Item1, t.Item2, t.Item3), comparer);
            return (a, b, c) => mem.Apply((a, b, c));
        }

        public static Func<A, B, C, D> Memoize<A, B, C, D>(Func<A, B, C, D> func, IEqualityComparer<A> comparerA, IEqualityComparer<B> comparerB, IEqualityComparer<C> comparerC) =>
          Memoize(func, EqualityComparers.AsValTupleComparer<A, B, C>(comparerA, comparerB, comparerC));

        public static Func<A, B, C, D> Memoize<A, B, C, D>(Func<A, B, C, D> func) =>
          Memoize(func, EqualityComparer<(A, B, C)>.Default);
    }
}
