/*
 * Event data for ItemAdded: the cache that raised it, the added item, and the key it was stored
 * under.
 */
using System;

namespace PrivaVia.Caching
{
  public class ItemAddedEventArgs : EventArgs
  {
    public ICache Cache { get; }
    public string CacheKey { get; }
    public object Item { get; }

    public ItemAddedEventArgs(ICache cache, object item, string cacheKey)
    {
      Cache = cache;
      Item = item;
      CacheKey = cacheKey;
    }
  }
}
