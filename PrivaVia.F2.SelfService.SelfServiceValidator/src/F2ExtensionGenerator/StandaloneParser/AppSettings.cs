using PrivaVia.Utility;

namespace F2ExtensionGenerator.StandaloneParser
{
    /// <summary>
    /// App settings container for F2ExtensionGenerator.StandaloneParser application
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// Path to the F2 Generator Extension directory
        /// </summary>
        public static AppSetting<string> ExtensionDir = new AppSetting<string>("ExtensionDir");
    }
}
