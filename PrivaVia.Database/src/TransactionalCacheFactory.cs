/*
 * Decorates a cache factory: each GetCache call fetches the named cache from the wrapped factory
 * and wraps it in a new TransactionalCache. Repeated calls for one name therefore yield separate
 * wrappers, each subscribed to DBHandler transaction events.
 */
using PrivaVia.Caching;

namespace PrivaVia.Database
{
    public class TransactionalCacheFactory : ICacheFactory
    {
        private ICacheFactory SourceFactory { get; set; }
        
        public TransactionalCacheFactory(ICacheFactory sourceFactory)
        {
            SourceFactory = sourceFactory;
        }
        
        public static ICacheFactory GetFactory(ICacheFactory sourceFactory)
        {
            return new TransactionalCacheFactory(sourceFactory);
        }
        
        public ICache GetCache(string name)
        {
            ICache source = SourceFactory.GetCache(name);
            return new TransactionalCache(source);
        }
    }
}
