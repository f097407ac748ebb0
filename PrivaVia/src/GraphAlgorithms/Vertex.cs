/*
 * Vertex holds content and outgoing edges, plus an index and a lowlink used by the strongly
 * connected components search.
 */
using System.Collections.Generic;

namespace PrivaVia.GraphAlgorithms
{
	public class Vertex<TVertex, TEdge>
	{
		public TVertex Content { get; protected set; }

		public IList<Edge<TEdge, TVertex>> Edges { get; protected set; }

		internal int index { get; set; }

		internal int lowlink { get; set; }

		public Vertex(TVertex content)
		{
			Content = content;
			Edges = new List<Edge<TEdge, TVertex>>();
			// -1 marks a vertex as not yet visited by the search.
			index = -1;
		}

		/// <summary>
		/// Called before each search so that every vertex counts as unvisited again.
		/// </summary>
		public void ResetInternalData()
        {
			index = -1;
            lowlink = 0;
        }
		public override string ToString()
		{
			return string.Format("Vertex({0})", Content);
		}
	}
}
