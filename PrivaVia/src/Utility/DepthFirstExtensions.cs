/*
 * Yields a tree's nodes depth first, each before its children: the single-root form yields the
 * root, then passes its children to the many-roots form.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Utility
{
    /// <summary>
    /// Walks a tree depth first, each node before its children, lazily.
    /// </summary>
    public static class DepthFirstExtensions
    {
        public static IEnumerable<T> AsDepthFirstEnumerable<T>(this T root, Func<T, IEnumerable<T>> children)
        {
            yield return root;
            // Nodes are produced only as the caller enumerates, and a cycle among children never
            // ends.
            foreach (var node in children(root).AsDepthFirstEnumerable(children))
                yield return node;
        }

        public static IEnumerable<T> AsDepthFirstEnumerable<T>(this IEnumerable<T> roots, Func<T, IEnumerable<T>> children)
        {
            return roots.SelectMany(root => root.AsDepthFirstEnumerable(children));
        }
    }
}
