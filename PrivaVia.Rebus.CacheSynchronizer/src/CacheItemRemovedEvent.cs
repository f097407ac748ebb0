/*
 * Carries the cache name and key of one removed item as a bus message; the empty constructor
 * leaves both null.
 */
namespace PrivaVia.Rebus.CacheSynchronizer
{
    public class CacheItemRemovedEvent
    {
        public string CacheName { get; set; }
        public string CacheKey { get; set; }


        public CacheItemRemovedEvent()
        {
        }

        public CacheItemRemovedEvent(string cacheName, string cacheKey)
        {
            this.CacheName = cacheName;
            this.CacheKey = cacheKey;
        }
    }
}
