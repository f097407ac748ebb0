using System;
using PrivaVia.Configuration;
using PrivaVia.Caching;

namespace PrivaVia.Database.Generic
{
    /// <summary>
    /// Provides central caching and cache handling
    /// </summary>
    static class GenericHandlerCache
    {

        #region -- private static variables --

        #region - public -

        /// <summary>
        /// Gets the general cache for objects
        /// </summary>
        internal static ICache SelectListCache;

        /// <summary>
        /// The default cache timeout
        /// </summary>
        internal static TimeSpan DefaultTimeout;

        #endregion

        #endregion

        #region -- static constructor --

        /// <summary>
        /// Runs once, on first use of either field, so the cache and default lifetime are set
        /// before any query reads them.
        /// </summary>
        static GenericHandlerCache()
        {
            // Twelve hours is 43200 seconds and is used when a caller gives no explicit lifetime.
            DefaultTimeout = TimeSpan.FromHours(12);
            ICacheFactory cacheFactory = CacheFactory.GetCacheFactory();
            // Every caller shares the single cache named "GenericHandler-SQL".
            SelectListCache = cacheFactory.GetCache("GenericHandler-SQL");
        }

        #endregion
    }
}
