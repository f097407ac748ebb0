using System;
using System.Collections.Generic;
using PrivaVia.Caching;

namespace PrivaVia.Caching
{
  public static class CacheExtensions
  {
    /// <summary>
    /// Values implementing this override the timeout passed to Get&lt;T&gt; with their own
    /// lifetime.
    /// </summary>
    public interface IHaveTimeToLive { TimeSpan TimeToLive { get; set; } }

    /// <summary>
    /// Marker stored in place of a null build result, so a cached "no value" is told apart from a
    /// miss (Get returns null).
    /// </summary>
    [Serializable]
    internal class NullResult
    {
    }

    // While storing null-results is per se good to avoid repeated work, the hidden assumption of many callers is that it's
    // safe to modify result objects without modifying the cached version. To ensure this, any type MUST implement ICloneable
    // to be allowed in the cache as per the check in EnsureCacheClone below.
    static Dictionary<Type, bool> IgnoredUncloneableTypes;
    /// <summary>
    /// NullResult is not ICloneable, so it must be registered to pass IsValidCacheType.
    /// </summary>
    static CacheExtensions()
    {
      IgnoredUncloneableTypes = new Dictionary<Type, bool>();
      RegisterUncloneableType(typeof(NullResult));
    }

    public static T Get<T>(this ICache cache, string key, TimeSpan timeout, Func<T> buildValue)
    {
      var value = cache.Get(key);
      if (value == null)
      {
        var cacheValue = buildValue();
        var ttlHolder = cacheValue as IHaveTimeToLive;
        // The item's own TimeToLive wins over the caller's timeout.
        var ttl = ttlHolder != null ? ttlHolder.TimeToLive : timeout;
        if (cacheValue == null)
          cache.Put(key, new NullResult(), timeout);
        else
          cache.Put(key, cacheValue, ttl);
        return cacheValue;
      }
      else if (value is NullResult)
      {
        // A cached null result returns default(T) without calling buildValue again.
        return default(T);
      }
      else if (value is T)
      {
        return (T)value;
      }
      else
        throw new CachedTypeMismatchException($"Cached type mismatch for key '{key}' in cache '{cache.CacheName}'. Got {value.GetType()} in cache but expected {typeof(T)}.");
    }

    public static bool IsCached(this ICache cache, string key)
    {
      var value = cache.Get(key);
      return value != null;
    }

    public static void RegisterUncloneableType(Type t)
    {
      // Registering the same type twice throws, because Dictionary.Add rejects duplicate keys.
      IgnoredUncloneableTypes.Add(t, true);
    }

    public static bool IsValidCacheType(object value)
    {
      if (value == null)
        return true;
      var type = value.GetType();
      // Value types and strings... only class types need ICloneable; structs are copied on
      // assignment.
      return !type.IsClass || value is ICloneable || IgnoredUncloneableTypes.ContainsKey(type);
    }

    public static object EnsureCacheClone(string cacheName, string key, object value)
    {
      if (!IsValidCacheType(value))
      {
        var errorMessage = $"The type {value.GetType()} does not implement ICloneable. It should do so in order to be inserted as {key} in the MemoryCache {cacheName}.";
        throw new ArgumentException(errorMessage);
      }
      // The clone is what gets stored, so later changes to the caller's object do not reach the
      // cache.
      if (value is ICloneable)
        value = ((ICloneable)value).Clone();

      return value;
    }

  }
}
