/*
 * Orders vertices so that each comes before the vertices its edges reach, using a depth-first
 * search. Reversing puts each vertex after its targets.
 */
using PrivaVia.Collections.List;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.GraphAlgorithms.TopologicalOrdering
{
    public static class TopologicalOrdering
    {
        public static IEnumerable<T> Order<T> (IEnumerable<T> vertices, Func<T, IEnumerable<T>> edgeFunc, bool reverse, IEqualityComparer<T> vertexComparer)
        {
            var ordered = new TopologicalOrderingDFS<T>(vertices, edgeFunc, vertexComparer).Order();
            return reverse ? ordered.Reverse() : ordered;
        }
        public static IEnumerable<T> Order<T>(IEnumerable<T> vertices, Func<T, IEnumerable<T>> edgeFunc, bool reverse)
        {
            // Uses the type's default equality to match vertices.
            return Order(vertices, edgeFunc, reverse, EqualityComparer<T>.Default);    
        }
    }
}
