using PrivaVia.GraphAlgorithms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.GraphAlgorithms
{
    /// <summary>
    /// Tarjan's algorithm: returns strongly connected components, each as a list of vertices, in
    /// the order their roots finish.
    /// </summary>
    public static class StronglyConnectedComponents
    {
        public static IList<IList<Vertex<V, E>>> FindAll<V, E>(Graph<V, E> graph)
        {
			// A fresh algorithm object per call keeps the index counter and stack separate between
			// calls.
			var algorithm = new StronglyConnectedComponentsAlgorithm<V, E>();
            return algorithm.FindAll(graph);
        }

        private class StronglyConnectedComponentsAlgorithm<TVertex, TEdge>
        {
            /// <summary>
            /// Temprory data for SCC algorithm
            /// </summary>
            private IList<IList<Vertex<TVertex, TEdge>>> StronglyConnectedComponents; // Returned SCCs

            private Stack<Vertex<TVertex, TEdge>> S;
            private int index;
            private Graph<TVertex, TEdge> dg;

            public IList<IList<Vertex<TVertex, TEdge>>> FindAll(Graph<TVertex, TEdge> g)
            {
                // Clears index and lowlink left by an earlier run; without it, already-visited
                // vertices would be skipped.
                g.ResetInternalVertexData();
                StronglyConnectedComponents = new List<IList<Vertex<TVertex, TEdge>>>();

                index = 0;
                S = new Stack<Vertex<TVertex, TEdge>>();
                dg = g;

                // main algorithm
                foreach (Vertex<TVertex, TEdge> v in g.Vertices)
                {
                    // A negative index means unvisited; each vertex starts exactly one traversal.
                    if (v.index < 0) ComputeComponents(v);
                }
                return StronglyConnectedComponents;
            }

            /// <summary>
            /// Use v.index for visited check, lowlink for SCC identification!
            /// </summary>
            private void ComputeComponents(Vertex<TVertex, TEdge> v)
            {
                // index is the visit order, lowlink the smallest index reachable while still on
                // the stack.
                v.index = index;
                v.lowlink = index;
                index++;
                S.Push(v);

                // Run through all children of v and update lowlink accordingly
                foreach (Edge<TEdge, TVertex> e in v.Edges)
                {
                    if (e.Target.index < 0) // if w is non-visited
                    {
                        // Recursion depth grows with path length, so a very long chain can
                        // overflow the call stack.
                        ComputeComponents(e.Target);
                        v.lowlink = Math.Min(v.lowlink, e.Target.lowlink);
                    }
                    else if (S.Contains(e.Target))
                        // could use "sigma" instead of "S" (the current SSC), since we are only interested in back-edges within it.
                    {
                        // Only targets still on the stack are in the current component; finished
                        // components are ignored. S.Contains is linear in stack size.
                        v.lowlink = Math.Min(v.lowlink, e.Target.index);
                    }
                }

                // Check if v is root
                if (v.lowlink == v.index)
                {
                    // v is the root: everything above and including v on the stack forms one
                    // component, popped in reverse push order.
                    List<Vertex<TVertex, TEdge>> c = new List<Vertex<TVertex, TEdge>>();
                    Vertex<TVertex, TEdge> w;
                    do
                    {
                        w = S.Pop();
                        c.Add(w);
                    } while (v != w); // Loop until w is v (the root)
                    StronglyConnectedComponents.Add(c);
                }
            }
        }
    }
}
