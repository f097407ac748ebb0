/*
 * Event data for ItemRemoved: the cache that raised it, the removed item (NoCache passes null),
 * and its key.
 */
using System;

namespace PrivaVia.Caching
{
  public class ItemRemovedEventArgs : EventArgs
  {
    public ICache Cache { get; }
    public string CacheKey { get; }
    public object Item { get; }

    public ItemRemovedEventArgs(ICache cache, object item, string cacheKey)
    {
      Cache = cache;
      Item = item;
      CacheKey = cacheKey;
    }
  }
}
