/*
 * Checks the sort-text OrderBy extension and the layered read-only dictionary view.
 */
using PrivaVia.Collections.Dictionary;
using PrivaVia.Linq;
using Xunit;

namespace PrivaVia.Tests.Base
{
    public class CollectionTests
    {
        public class Row
        {
            public int A { get; set; }
            public string B { get; set; }
        }

        [Fact]
        public void OrderBy_sort_text_orders_by_each_key_in_turn_with_its_direction()
        {
            var rows = new[] { new Row { A = 1, B = "x" }, new Row { A = 2, B = "y" }, new Row { A = 3, B = "x" } };
            // B descending puts the y row (A=2) first. The two x rows then sort by A descending, 3
            // before 1. The direction words are matched without regard to case.
            var sorted = rows.OrderBy("B DESC, A desc").Select(r => r.A).ToList();
            Assert.Equal(new[] { 2, 3, 1 }, sorted);
            Assert.Throws<ArgumentException>(() => rows.OrderBy("Missing").ToList());
        }

        [Fact]
        public void AddScope_reads_the_top_scope_first_and_counts_shared_keys_once()
        {
            IReadOnlyDictionary<string, int> bottom = new Dictionary<string, int> { ["a"] = 1, ["b"] = 2 };
            var stacked = bottom.AddScope(new Dictionary<string, int> { ["b"] = 20, ["c"] = 30 });
            Assert.Equal(20, stacked["b"]);
            Assert.Equal(1, stacked["a"]);
            // The view has three keys, not four, because "b" is in both layers and counts once;
            // the top layer's 20 hides the lower 2.
            Assert.Equal(3, stacked.Count);
            Assert.Equal(new[] { "a", "b", "c" }, stacked.Keys.OrderBy(k => k));
            Assert.Throws<KeyNotFoundException>(() => stacked["d"]);
        }

    }
}
