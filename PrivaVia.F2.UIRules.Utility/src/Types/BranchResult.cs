/*
 * Holds a value given either directly or as a factory that Lazy<T> runs on the first read of Value
 * and then caches; a supplied factory always takes precedence.
 */
using System;

namespace PrivaVia.F2.UIRules.Utility.Types
{
    public class BranchResult<T>
    {
        private T ImmediateResult { get; }
        private Lazy<T> LazyResult { get; }

        public T Value
            => LazyResult == null ? ImmediateResult : LazyResult.Value;

        public BranchResult(T immediateResult)
        {
            ImmediateResult = immediateResult;
        }
        public BranchResult(Func<T> lazyResult)
        {
            LazyResult = new Lazy<T>(lazyResult);
        }

    }
}
