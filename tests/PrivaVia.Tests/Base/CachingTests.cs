/*
 * Checks least-recently-used eviction in a cache that holds two entries, where a read counts as a
 * use.
 */
using PrivaVia.Caching;
using Xunit;

namespace PrivaVia.Tests.Base
{
    public class CachingTests
    {
        [Fact]
        public void LRUCache_evicts_the_least_recently_used_entries_when_full()
        {
            var cache = new LRUCache<string, int>(2, 1);
            cache.AddReplace("a", 1);
            Thread.Sleep(20);
            cache.AddReplace("b", 2);
            Thread.Sleep(20);
            Assert.True(cache.TryGet("a", out _)); // "a" is now the most recently used
            Thread.Sleep(20);
            // With "a" just read, "b" is now the oldest use, so adding a third entry evicts it.
            cache.AddReplace("c", 3);

            Assert.False(cache.TryGet("b", out _));
            Assert.True(cache.TryGet("a", out var a));
            Assert.Equal(1, a);
            Assert.True(cache.TryGet("c", out var c));
            Assert.Equal(3, c);
        }
    }
}
