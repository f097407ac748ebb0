/*
 * Pairs a sort direction with a key-selector expression; both are set once at construction and
 * read by the ordering extensions.
 */
using System;
using System.Linq.Expressions;

namespace PrivaVia.Linq
{
    public class SortKey<TSource>
    {
        public SortKeyDirection Direction { get; private set; }
        public Expression<Func<TSource, object>> Key { get; private set; }

        public SortKey(SortKeyDirection direction, Expression<Func<TSource, object>> key)
        {
            Direction = direction;
            Key = key;
        }
    }
}
