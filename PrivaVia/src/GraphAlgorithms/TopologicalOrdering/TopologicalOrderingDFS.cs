/*
 * Depth-first topological sort. The constructor records every given vertex as unmarked. Order
 * visits unmarked vertices until none remain. Each visit marks a vertex temporary, visits its edge
 * targets, then marks it permanent and prepends it. Reaching a temporary vertex again means a
 * cycle, and the sort throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.GraphAlgorithms.TopologicalOrdering
{
    internal class TopologicalOrderingDFS<T>
    {
        // http://en.wikipedia.org/wiki/Topological_sorting

        private HashSet<T> UnmarkedVertices;
        private Dictionary<T, Mark> VertexMarks;
        private Func<T, IEnumerable<T>> EdgeFunc;
        private LinkedList<T> OrderedVertices =  new LinkedList<T>();

        public TopologicalOrderingDFS(IEnumerable<T> vertices, Func<T, IEnumerable<T>> edgeFunc, IEqualityComparer<T> vertexComparer)
        {
            UnmarkedVertices = new HashSet<T>(vertexComparer);
            VertexMarks = new Dictionary<T, Mark>(vertexComparer);
            EdgeFunc = edgeFunc;

            foreach (var vertex in vertices) {
                UnmarkedVertices.Add(vertex);
                VertexMarks.Add(vertex, Mark.Unmarked);
            }

        }
        public LinkedList<T> Order()
        {
            // Visit removes the vertex from UnmarkedVertices, so each pass shrinks the set and the
            // loop ends.
            while (UnmarkedVertices.Count > 0)
                // Vertices with a temporary mark should be considered unmarked
                // Thus, we only combine checking should we continue with the overall loop
                Visit(UnmarkedVertices.First());

            return OrderedVertices;
        }

        private void Visit(T n)
        {
            // Edge targets missing from the initial vertex list count as unmarked and are added to
            // VertexMarks when they are visited.
            var mark = VertexMarks.TryGetValue(n, out var m) ? m : Mark.Unmarked;
            if (mark == Mark.Permanent) return;
            // A temporary mark means n is on the current recursion path, so the edge closes a
            // cycle.
            if (mark == Mark.Temporary) throw new InvalidOperationException("The graph is not a 'Direced-Acyclic-Graph', and cannot be sorted");

            UnmarkedVertices.Remove(n);
            VertexMarks[n] = Mark.Temporary;

            // Recursion:
            foreach (var t in EdgeFunc(n))
                Visit(t);

            VertexMarks[n] = Mark.Permanent;

            // Prepending after all targets are placed keeps n ahead of them. For a→b, b is added
            // first and a goes in front, giving [a, b].
            OrderedVertices.AddFirst(n);

        }

    }

}
