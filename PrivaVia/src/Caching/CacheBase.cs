/*
 * Abstract cache base that holds the cache name and three events, and gives derived caches
 * protected helpers to raise those events; all storage operations are left abstract.
 */
using System;
using PrivaVia.Caching;

namespace PrivaVia.Caching
{
  public abstract class CacheBase : ICache
  {
    public event EventHandler<ItemAddedEventArgs> ItemAdded;
    public event EventHandler<ItemRemovedEventArgs> ItemRemoved;
    public event EventHandler<CacheClearedEventArgs> CacheCleared;

    public string CacheName { get; }

    public CacheBase(string name)
    {
      CacheName = name;
    }

    protected virtual void OnItemAdded(object item, string cacheKey)
    {
      // Copying the delegate to a local before the null check means a handler removed on another
      // thread in between cannot cause a NullReferenceException.
      var handler = ItemAdded;
      if (handler != null) { handler(this, new ItemAddedEventArgs(this, item, cacheKey)); }
    }

    protected virtual void OnItemRemoved(object item, string cacheKey)
    {
      var handler = ItemRemoved;
      if (handler != null) { handler(this, new ItemRemovedEventArgs(this, item, cacheKey)); }
    }

    protected virtual void OnCacheCleared()
    {
      var handler = CacheCleared;
      if (handler != null) { handler(this, new CacheClearedEventArgs(this)); }
    }

    public abstract void Clear();
    public abstract bool Add(string key, object value, TimeSpan timeout);
    public abstract void Put(string key, object value, TimeSpan timeout);
    public abstract object Get(string key);
    public abstract bool ContainsKey(string key);
    public abstract void Remove(string key);
  }
}
