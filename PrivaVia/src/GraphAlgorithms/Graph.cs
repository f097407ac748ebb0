/*
 * Holds a directed graph as vertices that each own their outgoing edges. Graph.FromAdjacencyList
 * builds one from (source, edge, target) triples, and AsAdjacencyList flattens it back into
 * triples, which is also what the debugger proxy displays.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PrivaVia.GraphAlgorithms
{
	[DebuggerTypeProxy(typeof(GraphAdjacencyListDebugView<,>))]
	public class Graph<TVertex, TEdge>
	{
		public ICollection<Vertex<TVertex, TEdge>> Vertices { get; protected set; }

		public Graph()
		{
			Vertices = new List<Vertex<TVertex, TEdge>>();
		}

		/// <summary>
		/// Keeps the given collection itself, so later changes to that collection show through
		/// Vertices.
		/// </summary>
		public Graph(ICollection<Vertex<TVertex, TEdge>> vertices)
		{
			Vertices = vertices;
		}

		/// <summary>
		/// Vertices with no edges in or out yield no triple, so a round trip through
		/// FromAdjacencyList drops them.
		/// </summary>
		public IEnumerable<(TVertex, TEdge, TVertex)> AsAdjacencyList()
		{
			return Vertices.SelectMany(
				src => src.Edges.Select(e => (src.Content, e.Content, e.Target.Content))
			);
		}

		internal void ResetInternalVertexData()
		{
			foreach (var v in Vertices)
				v.ResetInternalData();
		}
	}

	public static class Graph
	{
		public static Graph<V, E> FromAdjacencyList<V, E>(IEnumerable<(V, E, V)> adjList) =>
			FromAdjacencyList(adjList, EqualityComparer<V>.Default);

		public static Graph<V, E> FromAdjacencyList<V, E>(IEnumerable<(V, E, V)> adjList, IEqualityComparer<V> vertexComparer)
		{
			var vertexDict = new Dictionary<V, Vertex<V, E>>(vertexComparer);
			// Returns the one vertex for a content value under vertexComparer and creates it on
			// first sight, so every triple naming equal contents links the same vertex object.
			Vertex<V, E> GetVertex(V v)
			{
				Vertex<V, E> existing;
				if (vertexDict.TryGetValue(v, out existing)) return existing;

				var newVertex = new Vertex<V, E>(v);
				vertexDict.Add(v, newVertex);
				return newVertex;
			}
			foreach (var (srcContent, edgeContent, tgtContent) in adjList)
			{
				var src = GetVertex(srcContent);
				var target = GetVertex(tgtContent);
				// Duplicate triples add parallel edges here; they are not merged.
				src.Edges.Add(new Edge<E, V>(edgeContent, target));
			}
			return new Graph<V, E>(vertexDict.Values);
		}
	}

	public class GraphAdjacencyListDebugView<TVertex, TEdge>
	{
		private readonly Graph<TVertex, TEdge> Graph;

		public GraphAdjacencyListDebugView(Graph<TVertex, TEdge> graph)
		{
			this.Graph = graph;
		}

		[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
		public (TVertex, TEdge, TVertex)[] Items => Graph.AsAdjacencyList().ToArray();
	}
}
