/*
 * Checks TopologicalOrdering.Order on a small edge map. The chain a→b→c comes out source first, or
 * sink first when reversed, and a two-vertex cycle throws.
 */
using PrivaVia.GraphAlgorithms.TopologicalOrdering;
using Xunit;

namespace PrivaVia.Tests.Base
{
    public class TopologicalOrderingTests
    {
        [Fact]
        public void Each_vertex_comes_before_the_targets_of_its_edges_and_reverse_puts_them_first()
        {
            // c is listed first, so the expected order has to come from the edges and not from
            // insertion order.
            var edges = new Dictionary<string, string[]> { ["c"] = new string[0], ["a"] = new[] { "b" }, ["b"] = new[] { "c" } };

            Assert.Equal(new[] { "a", "b", "c" }, TopologicalOrdering.Order(edges.Keys, v => edges[v], false));
            Assert.Equal(new[] { "c", "b", "a" }, TopologicalOrdering.Order(edges.Keys, v => edges[v], true));
        }

        [Fact]
        public void A_cycle_cannot_be_ordered()
        {
            var edges = new Dictionary<string, string[]> { ["a"] = new[] { "b" }, ["b"] = new[] { "a" } };

            // ToList enumerates the result inside the lambda, so an exception raised while
            // iterating is also caught by Assert.Throws.
            Assert.Throws<InvalidOperationException>(() => TopologicalOrdering.Order(edges.Keys, v => edges[v], false).ToList());
        }
    }
}
