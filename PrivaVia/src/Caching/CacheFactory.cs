/*
 * Chooses the process-wide cache factory by name. Factories are registered under case-insensitive
 * names, with "None" mapped to NoCacheFactory. On first use, GetCacheFactory looks up the name
 * returned by ConfigReader, which by default reads the "CacheSetting" app setting, and keeps the
 * result. A registration made after that first lookup has no effect until Reset clears the kept
 * factory and restores the default reader.
 */
using System;
using System.Collections.Concurrent;
using PrivaVia.Log;
using PrivaVia.Utility;
using System.Linq;

namespace PrivaVia.Caching
{
  public static class CacheFactory
  {
    private static ConcurrentDictionary<string, ICacheFactory> cacheFactories;
    private static ICacheFactory cacheFactory;
    private static ILog logger = LogManager.GetLogger(typeof(CacheFactory));

    /// <summary>
    /// Can be replaced so the setting comes from elsewhere; Reset puts the default reader back.
    /// </summary>
    public static Func<string> ConfigReader { get; set; } = new Func<string>(() => AppSettingsProvider.Get("CacheSetting"));

    static CacheFactory()
    {
      cacheFactories = new ConcurrentDictionary<string, ICacheFactory>(StringComparer.InvariantCultureIgnoreCase);
      cacheFactories["None"] = new NoCacheFactory();
    }

    public static void RegisterCacheFactory(string configName, ICacheFactory factory)
    {
      if(string.IsNullOrWhiteSpace(configName))
        throw new ArgumentNullException(nameof(configName));
      if(factory == null)
        throw new ArgumentNullException(nameof(factory));

      cacheFactories[configName] = factory;
    }
    /// <summary>
    /// An empty setting and an unknown name both fall back to NoCacheFactory; for an unknown name
    /// the error log lists the valid names, such as 'None'.
    /// </summary>
    public static ICacheFactory GetCacheFactory()
    {
      if(cacheFactory == null)
      {
        var config = ConfigReader();
        if(string.IsNullOrEmpty(config))
        {
          logger.Debug("No cachefactory configured");
        }
        else
        {
          // On a miss, TryGetValue writes null into cacheFactory, and the null check below then
          // replaces it with NoCacheFactory.
          if(!cacheFactories.TryGetValue(config, out cacheFactory))
          {
            var availableFactories = string.Join(", ", cacheFactories.Keys.Select(s => "'" + s + "'"));
            logger.Error($"Unknown cachefactory specified: '{config}' (in the config-setting 'CacheSetting'). Continuing without cache. The following values are valid in the configsetting: {availableFactories} (or you can leave it blank).");
          }
        }
        if(cacheFactory == null)
          cacheFactory = new NoCacheFactory();
      }
      return cacheFactory;
    }

    public static void Reset()
    {
      cacheFactory = null;
      ConfigReader = new Func<string>(() => AppSettingsProvider.Get("CacheSetting"));
    }
  }
}
