using PrivaVia.Utility;

namespace PrivaVia.F2.Logging
{
    /// <summary>
    /// These are read from app settings, which must be initialized before Configure reads them.
    /// </summary>
    internal static class LoggingAppSettings
    {
        public static readonly AppSetting<string> Log4NetApplicationName =
            new AppSetting<string>("Log4Net.ApplicationName", null, false, null, PrivaVia.Utility.AppSetting.TrimSetting.EnableTrim);

        // By default the following setting can locate log4net.config if it's in the app's basedir that we use this configurationpath.
        public static readonly AppSetting<string> Log4NetConfigFile =
            new AppSetting<string>("Log4Net.ConfigFile", "~/log4net.config", false, null, PrivaVia.Utility.AppSetting.TrimSetting.EnableTrim);

        /// <summary>
        /// Null by default, which leaves internal log4net tracing off.
        /// </summary>
        public static readonly AppSetting<string> InternalLog4NetTraceFile =
            new AppSetting<string>("Log4Net.InternalLog4NetTraceFile", null, false, null, PrivaVia.Utility.AppSetting.TrimSetting.EnableTrim);
    }
}
