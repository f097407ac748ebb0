using System;
using System.Collections.Generic;

namespace PrivaVia.Linq
{
    public static partial class LinqTakeFirstNotThrowsExtensions
    {
        /// <summary>
        /// Calls the functions in order and returns the first result whose function does not throw
        /// TException; defaultValue when all of them throw (or there are none). Other exceptions
        /// propagate.
        /// </summary>
        public static TReturn TakeFirstNotThrows<TReturn, TException>(this IEnumerable<Func<TReturn>> source, TReturn defaultValue)
            where TException : Exception
        {
            foreach (var f in source)
            {
                try
                {
                    return f();
                }
                catch (TException)
                {
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// As above, but when every function throws TExceptionCatch, the exception that
        /// throwIfNoReturn makes is thrown.
        /// </summary>
        public static TReturn TakeFirstNotThrows<TReturn, TExceptionCatch, TExceptionThrow>(this IEnumerable<Func<TReturn>> source, Func<TExceptionThrow> throwIfNoReturn)
            where TExceptionCatch : Exception
            where TExceptionThrow : Exception
        {
            foreach (var f in source)
            {
                try
                {
                    return f();
                }
                catch (TExceptionCatch)
                {
                }
            }
            throw throwIfNoReturn();
        }
    }
}
