using System;
using System.Linq;
using PrivaVia.Caching;

namespace PrivaVia.Windows.Caching
{
  /// <summary>
  /// A named cache in this process's memory, over System.Runtime.Caching; each item expires when
  /// its timeout has passed since it was stored.
  /// </summary>
  public class MemoryCache : CacheBase
  {
    private System.Runtime.Caching.MemoryCache _cache;

    public MemoryCache(string name) : base(name)
    {
      _cache = new System.Runtime.Caching.MemoryCache(name);
    }

    public override void Clear()
    {
      // Swaps in a fresh cache before disposing the old one, so calls made after the swap use a
      // live instance.
      var old = _cache;
      _cache = new System.Runtime.Caching.MemoryCache(CacheName);
      old.Dispose();
      OnCacheCleared();
    }

    public override bool Add(string key, object value, TimeSpan timeout)
    {
      // Add keeps an existing entry and returns false, and it raises the added event only on
      // success.
      var added = _cache.Add(key, value, DateTimeOffset.Now + timeout);
      if (added)
        OnItemAdded(value, key);
      return added;
    }

    public override void Put(string key, object value, TimeSpan timeout)
    {
      // Put overwrites any entry with the key and always raises the added event.
      _cache.Set(key, value, DateTimeOffset.Now + timeout);
      OnItemAdded(value, key);
    }

    public override object Get(string key)
    {
      return _cache.Get(key);
    }

    public override bool ContainsKey(string key)
    {
      return _cache.Contains(key);
    }

    public override void Remove(string key)
    {
      var item = _cache.Remove(key);
      if (item != null)
        OnItemRemoved(item, key);
    }
  }
}
