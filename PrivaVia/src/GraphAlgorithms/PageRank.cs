/*
 * Computes PageRank over a Graph by 20 fixed rounds of power iteration with damping 0.85,
 * returning each vertex's score keyed by its position in graph.Vertices. Each vertex first gets an
 * index, then a VertexData holding its current and next score. Every round spreads each score
 * evenly over its distinct targets, or over all vertices if it has none, then applies damping to
 * every vertex.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Linq.Framework;

namespace PrivaVia.GraphAlgorithms
{
    public static class PageRank
    {
        public static IDictionary<int, double> CalculatePageRank<TVertex, TEdge>(Graph<TVertex, TEdge> graph) =>
            new PageRankAlgorithm<TVertex, TEdge>().Calculate(graph);

        // Tracks page ranks during the execution of the algorithm
        private class VertexData<TVertex, TEdge>
        {
            public Vertex<TVertex, TEdge> Vertex { get; protected set; }
            public IList<Edge<TEdge, TVertex>> DistinctEdges { get; protected set; }
            public double PageRank { get; set; }
            public double NextPageRank { get; set; }

            public VertexData(Vertex<TVertex, TEdge> vertex, double pageRank)
            {
                Vertex = vertex;
                // Parallel edges to one target count once, so they add no extra weight when a
                // score is split.
                DistinctEdges = vertex.Edges.DistinctBy(e => e.Target.index).ToList();
                PageRank = pageRank;
                NextPageRank = 0;
            }
        }

        class PageRankAlgorithm<TVertex, TEdge>
        {
            public IDictionary<int, double> Calculate(Graph<TVertex, TEdge> graph)
            {
                //create vertex index for pagerank
                graph.ResetInternalVertexData();
                int vertexCount = graph.Vertices.Count;
                var vertexData = new VertexData<TVertex, TEdge>[vertexCount];
                int vertexIndex = 0;
                foreach (var vertex in graph.Vertices)
                    vertex.index = vertexIndex++;
                // Construction waits for this second pass because DistinctEdges reads
                // Target.index, which must already be set on every vertex.
                vertexIndex = 0;
                foreach (var vertex in graph.Vertices)
                    vertexData[vertexIndex++] = new VertexData<TVertex, TEdge>(vertex, 1.0 / vertexCount);

                //build page rank
                double dampingFactor = 0.85;
                for (int i = 0; i < 20; ++i)
                {
                    foreach (var v in vertexData)
                    {
                        // With no distinct edges this divides by zero, but the loop below then
                        // adds nothing and the dangling branch spreads the score instead.
                        var pr = v.PageRank / v.DistinctEdges.Count;
                        foreach (var e in v.DistinctEdges)
                            vertexData[e.Target.index].NextPageRank += pr;
                        if (v.DistinctEdges.Count == 0)
                        {
                            //reward dangling vertices with links to every other vertex as a hack
                            foreach (var v2 in vertexData)
                                v2.NextPageRank += v.PageRank / vertexCount;
                        }
                    }
                    var sumPageRank = 0.0;
                    foreach (var v in vertexData)
                    {
                        // Example with A->B only and two vertices starting at 0.5: A gives B 0.5
                        // and dangling B gives each 0.25, so A = 0.075 + 0.85*0.25 = 0.2875 and B
                        // = 0.075 + 0.85*0.75 = 0.7125.
                        v.PageRank = (1.0 - dampingFactor) / vertexCount + dampingFactor * v.NextPageRank;
                        v.NextPageRank = 0;
                        sumPageRank += v.PageRank;
                    }
                }

                return vertexData.ToDictionary(v => v.Vertex.index, v => v.PageRank);
            }
        }
    }
}
