/*
 * Lazily runs each function in a sequence and yields only the results of calls that did not throw
 * the caught exception type.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Linq
{
    public static class LinqWhereNotThrowException
    {
        public static IEnumerable<TValue> WhereNotThrows<TValue, TException>(this IEnumerable<Func<TValue>> source)
            where TException : Exception
        {
            foreach (var func in source)
            {
                bool hasValue;
                TValue value;
                // C# forbids yield return inside a try with a catch, so the outcome is recorded
                // and yielded afterwards.
                try
                {
                    value = func();
                    hasValue = true;
                }
                catch (TException)
                {
                    value = default;
                    hasValue = false;
                }

                if (hasValue)
                    yield return value;
            }
        }
        public static IEnumerable<TValue> WhereNotThrows<TValue>(this IEnumerable<Func<TValue>> source) =>
            source.WhereNotThrows<TValue, Exception>();
    }
}
