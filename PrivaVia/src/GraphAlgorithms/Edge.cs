/*
 * An edge holds its content and its target vertex; the vertex whose edge list holds it is the
 * source.
 */
namespace PrivaVia.GraphAlgorithms
{
	public class Edge<TEdge, TVertex>
	{
		public TEdge Content { get; protected set; }
		public Vertex<TVertex, TEdge> Target { get; protected set; }

		public Edge(TEdge content, Vertex<TVertex, TEdge> target)
		{
			Content = content;
			Target = target;
		}

		public override string ToString() => $"Edge({Content}, {Target})";
	}
}
