/*
 * Event data for CacheCleared, carrying only the cache that was cleared.
 */
using System;

namespace PrivaVia.Caching
{
  public class CacheClearedEventArgs : EventArgs
  {
    public ICache Cache { get; }

    public CacheClearedEventArgs(ICache cache)
    {
      Cache = cache;
    }
  }
}
