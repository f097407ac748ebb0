/*
 * Receives cache-cleared and item-removed messages through Rebus and applies each to the
 * synchronizer registered under the message's cache name, ignoring names with no registration.
 * Registrations live in a static map shared by all handler instances, and one lock serializes
 * registration and handling.
 */
using PrivaVia.Log;
using Rebus.Handlers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrivaVia.Rebus.CacheSynchronizer
{
    class CacheSynchronizerListener :
        IHandleMessages<CacheClearedEvent>,
        IHandleMessages<CacheItemRemovedEvent>
    {
        private static object CacheLock = new object();
        protected static Dictionary<string, CacheSynchronizer> RegisteredCaches { get; set; } = new Dictionary<string, CacheSynchronizer>();

        internal static void RegisterSynchronizer(CacheSynchronizer synchronizer)
        {
            lock (CacheLock)
            {
                // The first registration for a cache name wins; later ones with the same name are
                // silently ignored.
                if (!RegisteredCaches.ContainsKey(synchronizer.Cache.CacheName))
                {
                    RegisteredCaches.Add(synchronizer.Cache.CacheName, synchronizer);
                }
            }
        }

        #region IHandleMessages
        public Task Handle(CacheClearedEvent message)
        {
            // The lock is held across the clear so another message cannot interleave with the
            // flag-and-clear pair.
            lock (CacheLock)
            {
                if (RegisteredCaches.TryGetValue(message.CacheName, out var cache))
                {
                    Logger.Debug($"Clear cache for '{message.CacheName}'.");
                    cache.ClearCache();
                }
            }

            // The work is synchronous, so a completed task is returned.
            return Task.CompletedTask;
        }

        public Task Handle(CacheItemRemovedEvent message)
        {
            lock (CacheLock)
            {
                if (RegisteredCaches.TryGetValue(message.CacheName, out var cache))
                {
                    cache.RemoveItem(message.CacheKey);
                    Logger.Debug($"Remove item '{message.CacheKey}' from cache '{message.CacheName}'.");
                }
            }

            return Task.CompletedTask;
        }
        #endregion

        ILog Logger = LogManager.GetLogger(typeof(CacheSynchronizerListener));
    }
}
