/*
 * Carries the name of a cleared cache as a bus message.
 */
namespace PrivaVia.Rebus.CacheSynchronizer
{
    public class CacheClearedEvent
    {
        public string CacheName { get; set; }

        public CacheClearedEvent()
        {
        }

        public CacheClearedEvent(string cacheName)
        {
            this.CacheName = cacheName;
        }
    }
}
