/*
 * Keeps a bounded key-value map in which each entry carries the time it was last added or read.
 * TryGet refreshes that time on a hit. When an insert finds the map at capacity, the evictCount
 * entries with the oldest times are dropped in one batch before the new entry goes in. Every
 * operation takes the same lock, and a null key makes each method return false or do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Caching
{
  public class LRUCache<T1, T2>
  {
    /// <summary>
    /// Holds each value with its last-access time from DateTime.Now; eviction replaces the whole
    /// dictionary, so this field is not readonly.
    /// </summary>
    private Dictionary<T1, (T2, DateTime)> cache;
    private readonly int capacity = 0;
    private readonly int evictCount = 0;
    private readonly object cacheLock = new object();

    public LRUCache(int capacity, int evictCount)
    {
      if (capacity < 1) throw new ArgumentOutOfRangeException(nameof(capacity));
      if (evictCount < 1) throw new ArgumentOutOfRangeException(nameof(evictCount));
      // evictCount must lie in 1..capacity, so an eviction always frees at least one slot and
      // never asks for more entries than exist.
      if (evictCount > capacity) throw new ArgumentOutOfRangeException(nameof(evictCount));

      this.capacity = capacity;
      this.evictCount = evictCount;

      this.cache = new Dictionary<T1, (T2, DateTime)>();
    }

    public bool TryGet(T1 key, out T2 val)
    {
      if (key == null)
      {
        val = default(T2);
        return false;
      }

      lock (cacheLock)
      {
        if (cache.ContainsKey(key))
        {
          (T2 item1, DateTime item2) = cache[key];
          val = item1;
          // Writing the tuple back with the current time is what makes a read count as recent use.
          cache[key] = (val, DateTime.Now);
          return true;
        }
        else
        {
          val = default(T2);
          return false;
        }
      }
    }

    public void AddReplace(T1 key, T2 val)
    {
      if (key == null) return;

      lock (cacheLock)
      {
        // Removing an existing key first means a replace never evicts other entries: with capacity
        // 3 and a full map, replacing a key drops Count to 2 before the check.
        if (cache.ContainsKey(key))
        {
          cache.Remove(key);
        }

        // Sorts the entries by timestamp and skips the oldest evictCount. With capacity 4 and
        // evictCount 2, adding a fifth key keeps the two newest entries plus the new one, 3 in
        // all.
        if (cache.Count >= capacity)
        {
          // Evict stuff
          cache = cache
              .OrderBy(x => x.Value.Item2)
              .Skip(evictCount)
              .ToDictionary(x => x.Key, x => x.Value);
        }

        cache.Add(key, (val, DateTime.Now));
      }
    }

    /// <summary>
    /// Unlike AddReplace, an existing key keeps its old value and only gets a fresh timestamp; the
    /// method returns true only when a new entry was inserted.
    /// </summary>
    public bool AddOrUpdateTimestamp(T1 key, T2 val)
    {
      if (key == null) return false;

      lock (cacheLock)
      {
        if (cache.ContainsKey(key))
        {
          (T2 item1, DateTime item2) = cache[key];
          cache[key] = (item1, DateTime.Now);
          return false;
        }
        else
        {
          if (cache.Count >= capacity)
          {
            // Evict stuff
            cache = cache
                .OrderBy(x => x.Value.Item2)
                .Skip(evictCount)
                .ToDictionary(x => x.Key, x => x.Value);
          }

          cache.Add(key, (val, DateTime.Now));
          return true;
        }
      }
    }

    public bool Remove(T1 key)
    {
      if (key == null) return false;

      lock (cacheLock)
      {
        if (cache.ContainsKey(key))
        {
          cache.Remove(key);
          return true;
        }
        else
        {
          return false;
        }
      }
    }
  }
}
