/*
 * Publishes a cache's local removals and clears to a bus, and applies removals or clears received
 * from the bus. RegisterCache subscribes a wrapper to the cache's events and hands it to the
 * listener, which calls ClearCache or RemoveItem. Those methods switch a publishing flag off, and
 * the next event handler call resets it instead of publishing.
 */
using System.Collections.Generic;
using PrivaVia.Caching;
using PrivaVia.Utility;
using System.Threading;
using PrivaVia.Database;

namespace PrivaVia.Rebus.CacheSynchronizer
{
    public class CacheSynchronizer
    {
        internal ICache Cache { get; }
        protected ICSyncBus Bus { get; }
        /// <summary>
        /// Holds the flag per async flow and is used only when DBHandler has no current context;
        /// null means not yet set.
        /// </summary>
        protected AsyncLocal<bool?> _enablePublishing = new AsyncLocal<bool?>();

        protected bool EnablePublishing
        {
            get
            {
                // With a current DB context the flag is kept there; a missing or non-bool entry
                // reads as true.
                var context = DBHandler.GetContext(false);
                if (context != null)
                {
                    var val = context["CacheSynchronizer_EnablePublishing"];
                    if (val is bool)
                        return (bool)val;
                }
                else
                {
                    if (!_enablePublishing.Value.HasValue)
                        _enablePublishing.Value = true;
                    return _enablePublishing.Value.Value;
                }

                return true;
            }
            set
            {
                var context = DBHandler.GetContext(false);

                if (context != null)
                    context["CacheSynchronizer_EnablePublishing"] = value;
                else
                    _enablePublishing.Value = value;
            }
        }

        public static void RegisterCache(ICache cache, ICSyncBus bus)
        {
            var cacheSync = new CacheSynchronizer(cache, bus);
            CacheSynchronizerListener.RegisterSynchronizer(cacheSync);
        }

        internal CacheSynchronizer(ICache cache, ICSyncBus bus)
        {
            Cache = cache;
            Bus = bus;

            EnablePublishing = true;

            Cache.ItemRemoved += Cache_ItemRemoved;
            Cache.CacheCleared += Cache_CacheCleared;
        }

        internal void ClearCache()
        {
            // Suppresses publishing for the next cache event so the incoming clear is not echoed
            // back to the bus.
            EnablePublishing = false;
            Cache.Clear();
        }

        internal void RemoveItem(string cacheKey)
        {
            EnablePublishing = false;
            Cache.Remove(cacheKey);
        }

        #region Events
        void Cache_ItemRemoved(object sender, ItemRemovedEventArgs e)
        {
            if (EnablePublishing)
            {
                Bus.Publish(new CacheItemRemovedEvent(e.Cache.CacheName, e.CacheKey));
            }
            else
            {
                // The suppressed event is consumed here, and publishing resumes for later events.
                EnablePublishing = true;
            }
        }

        void Cache_CacheCleared(object sender, CacheClearedEventArgs e)
        {
            if (EnablePublishing)
            {
                Bus.Publish(new CacheClearedEvent(e.Cache.CacheName));
            }
            else
            {
                EnablePublishing = true;
            }
        }
        #endregion
    }
}
