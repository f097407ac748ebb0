/*
 * Lazily computes a value on the first read of Data and keeps it. A null result or an exception
 * leaves the cache empty, so the next read calls the provider again.
 */
using System;

namespace PrivaVia.F2.BOMConnector.BOMAPI
{
    internal class DataCache<T> where T : new()
    {
        /// <summary>
        /// The lock is static, so all caches with the same T share it.
        /// </summary>
        private static object ThreadLock = new object();
        private T _data;
        private Func<T> DataProvider;

        public DataCache(Func<T> dataProvider)
        {
            DataProvider = dataProvider;
        }
        public T Data
        {
            get
            {
                lock (ThreadLock)
                {
                    if (_data == null)
                    {
                        _data = DataProvider();
                    }
                }
                
                return _data;
            }
        }
    }
}
