using System.Configuration;
using log4net.Config;

namespace PrivaVia.Log4net
{
  /// <summary>
  /// Starts log4net for a process: once, from the &lt;log4net&gt; section of the application's own
  /// config file when it has one. Programs that load log4net.config themselves do that after this.
  /// </summary>
  public static class Log4netInitializer
  {
    private static readonly object Lock = new object();
    private static bool _initialized;

    public static void Initialize()
    {
      lock (Lock)
      {
        if (_initialized)
          return;
        _initialized = true;
        if (ConfigurationManager.GetSection("log4net") != null)
          XmlConfigurator.Configure();
      }
    }
  }
}
