/*
 * Caches a function's results per argument. Keys are wrapped in NullableKey so that null arguments
 * can be cached too, because ConcurrentDictionary rejects null keys. The key comparer compares the
 * wrapped values with the given comparer. Apply returns the cached result or computes it through
 * GetOrAdd. Under concurrent calls, the function may run more than once for the same argument.
 */
using PrivaVia.Collections.Dictionary;
using PrivaVia.Comparison;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace PrivaVia.Functional
{
    public class MemoizedFunction<T, TResult>
    {
        public readonly Func<T, TResult> MemoizedFuntion;
        public IEqualityComparer<T> KeyComparer { get; }

        private readonly ConcurrentDictionary<NullableKey<T>, TResult> _memoizedResults;
        public IReadOnlyDictionary<T, TResult> MemoizedResults => 
            new NullableKeyDictionaryBridge<T, TResult>(_memoizedResults);

        public MemoizedFunction(Func<T, TResult> func, IEqualityComparer<T> comparer)
        {
            MemoizedFuntion = func;
            KeyComparer = comparer;
            _memoizedResults = new ConcurrentDictionary<NullableKey<T>, TResult>(
                EqualityComparers.FromValueSelectorAndEqualityComparer<NullableKey<T>, T>(k => k.KeyValue, comparer)
            );
        }
        public MemoizedFunction(Func<T, TResult> func)
            : this (func, EqualityComparer<T>.Default) { }

        // The memoization checking takes O(1) time, in average.
        public TResult Apply(T t)
        => _memoizedResults.GetOrAdd(
                new NullableKey<T>(t),
                NullTransformedMemoizedFunction
            );
        /// <summary>
        /// Unwraps the key so that the cached function receives the original argument, which may be
        /// null.
        /// </summary>
        private TResult NullTransformedMemoizedFunction(NullableKey<T> key) => MemoizedFuntion(key.KeyValue);

        /// <summary>
        /// Same function and comparer, but the cache starts empty.
        /// </summary>
        public MemoizedFunction<T, TResult> WithNewCache()
        => new MemoizedFunction<T, TResult>(MemoizedFuntion, KeyComparer);
    }


}
