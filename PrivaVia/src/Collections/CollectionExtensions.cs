/*
 * Collection helpers that add only non-null items, replace a collection's whole content, and
 * expose read-only views or mapped read-only copies.
 */
using PrivaVia.Linq;
using System;
using System.Collections.Generic;

namespace PrivaVia.Collections
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Returns the same collection so that calls can be chained; a null item leaves the
        /// collection unchanged.
        /// </summary>
        public static TCollection AddIfNotNull<TCollection, TItem>(this TCollection collection, TItem item)
            where TCollection : ICollection<TItem>
        {
            if (item == null)
                return collection;
            collection.Add(item);
            return collection;
        }

        /// <summary>
        /// Checks IsReadOnly before clearing, so a read-only collection throws with its contents
        /// untouched; the new items are then added in content's order.
        /// </summary>
        public static void SetContent<T>(this ICollection<T> source, IEnumerable<T> content)
        {
            if (source.IsReadOnly)
                throw new ArgumentException("The collection must not be ReadOnly");
            source.Clear();
            content.DoForEach(source.Add);
        }

        /// <summary>
        /// Returns src itself when it already implements IReadOnlyCollection; otherwise it wraps
        /// src in ReadOnlyCollectionWrapper.
        /// </summary>
        public static IReadOnlyCollection<T> AsReadOnly<T>(this ICollection<T> src) => src as IReadOnlyCollection<T> ?? new ReadOnlyCollectionWrapper<T>(src);

        /// <summary>
        /// A read-only copy of src with map applied to each value.
        /// </summary>
        public static IReadOnlyCollection<TOut> ValueTransform<TIn, TOut>(this IReadOnlyCollection<TIn> src, Func<TIn, TOut> map) => System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(src, map));
    }
}
