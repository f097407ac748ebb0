/*
 * Declares two shared string application settings, keyed IgnoreFilterDir and
 * IgnoreFilterSchemaDir, each built from its key and a default value.
 */
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.IgnoreFilter
{
    /// <summary>
    /// Application settings for the IgnoreFilters.
    /// </summary>
    public class IgnoreFilterAppSettings
    {
        public static readonly AppSetting<string> Dir = new AppSetting<string>("IgnoreFilterDir", "IgnoreFilters");
        public static readonly AppSetting<string> SchemaDir = new AppSetting<string>("IgnoreFilterSchemaDir", "");
    }
}
