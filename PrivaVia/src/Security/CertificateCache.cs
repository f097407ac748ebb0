/*
 * Memoizes certificates by store name, store location, find type and search key, so repeated
 * lookups skip opening the certificate store. One lock object guards every read and write of the
 * dictionary, while the composite string key is built outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace PrivaVia.Security
{
    internal class CertificateCache
    {
        /// <summary>
        /// Keyed by the string from GetCacheKey. A later Add with the same key overwrites the
        /// earlier certificate, and this class offers no way to remove entries.
        /// </summary>
        private Dictionary<string, X509Certificate2> Cache;

        private object ThisLock;

        public CertificateCache()
        {
            Cache = new Dictionary<string, X509Certificate2>();
            ThisLock = new object();
        }

        public void Add(
            StoreName storeName,
            StoreLocation storeLocation,
            X509FindType findType,
            string key,
            X509Certificate2 certificate)
        {
            string cacheKey = GetCacheKey(storeName, storeLocation, findType, key);
            lock (ThisLock)
            {
                Cache[cacheKey] = certificate;
            }
        }

        public bool TryGet(
            StoreName storeName,
            StoreLocation storeLocation,
            X509FindType findType,
            string key,
            out X509Certificate2 certificate)
        {
            string cacheKey = GetCacheKey(storeName, storeLocation, findType, key);
            lock (ThisLock)
            {
                Cache.TryGetValue(cacheKey, out certificate);
            }
            // A stored null certificate reads as a miss, because the result comes from the out
            // value rather than from TryGetValue's return.
            return certificate != null;
        }

        private string GetCacheKey(StoreName storeName, StoreLocation storeLocation, X509FindType findType, string key)
        {
            // Joins the enum names and the lower-cased key with no separators. For example, My,
            // CurrentUser, FindByThumbprint and "AB12" give "MyCurrentUserFindByThumbprintab12".
            // Keys that differ only in case therefore share an entry. A null key throws here.
            return string.Format("{0}{1}{2}{3}", storeName, storeLocation, findType, key.ToLower());
        }
    }
}
