/*
 * Where filters; the indexed form counts positions from one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.F2.SelfService.Common
{
    public static class MethodExtensions
    {
        public static IEnumerable<T> WhereOffset1<T>(this IEnumerable<T> src, Func<T, bool> w) => src.Where(x => w(x));
        /// <summary>
        /// For a, b, c the predicate (x, i) =&gt; i == 2 keeps b.
        /// </summary>
        public static IEnumerable<T> WhereOffset1<T>(this IEnumerable<T> src, Func<T, long, bool> w) => src.Where((x, i) => w(x, i + 1));
    }
}
