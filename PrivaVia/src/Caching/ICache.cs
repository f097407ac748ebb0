using System;
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.Caching
{
   /// <summary>
   /// Named cache keyed by string, with events that let observers track additions, removals and
   /// clears.
   /// </summary>
   public interface ICache
   {
      #region Members

      /// <summary>
      /// Event raised whenever an item is added to the cache.
      /// </summary>
      event EventHandler<ItemAddedEventArgs> ItemAdded;

      /// <summary>
      /// Event raised whenever an item is removed from the cache.
      /// </summary>
      event EventHandler<ItemRemovedEventArgs> ItemRemoved;

      /// <summary>
      /// Event raised whenever the cache is cleared.
      /// </summary>
      event EventHandler<CacheClearedEventArgs> CacheCleared;

      /// <summary>
      /// Gets the name of the cache.
      /// </summary>
      string CacheName { get; }

      #endregion

      #region Methods

      void Clear();

      /// <summary>
      /// Add a new item to the cache, with a timeout for how long the object should be kept
      /// in the cache. The default time out is provided by the cache as configuration param.
      /// </summary>
      bool Add(string key, object value, TimeSpan timeout);

      /// <summary>
      /// Put returns nothing and stores under the given key for the given timeout.
      /// </summary>
      void Put(string key, object value, TimeSpan timeout);

      /// <summary>
      /// Returns object, so callers must cast. A missing key is best checked with ContainsKey.
      /// </summary>
      object Get(string key);

      bool ContainsKey(string key);

      /// <summary>
      /// Remove an item from the cache
      /// </summary>
      void Remove(string key);

      #endregion
   }
}
