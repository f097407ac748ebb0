using System.Collections.Concurrent;
using PrivaVia.Caching;

namespace PrivaVia.Windows.Caching
{
  /// <summary>
  /// Hands out in-memory caches, one per name: asking twice for a name gives the same cache.
  /// </summary>
  public class MemoryCacheFactory : ICacheFactory
  {
    private readonly ConcurrentDictionary<string, ICache> _caches = new ConcurrentDictionary<string, ICache>();

    public ICache GetCache(string name)
    {
      return _caches.GetOrAdd(name, n => new MemoryCache(n));
    }
  }
}
