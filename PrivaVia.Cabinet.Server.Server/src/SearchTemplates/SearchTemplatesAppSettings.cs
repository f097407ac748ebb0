/*
 * Declares two plain app settings that locate search template files and their schema.
 */
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.SearchTemplates
{
    public static class SearchTemplatesAppSettings
    {
        public static readonly AppSetting<string> Dir = new AppSetting<string>(
            "SearchTemplatesDir",
            "SearchTemplates"
        );

        /// <summary>
        /// The default is empty, so the parser combines it with the templates directory and looks
        /// for schemas in that directory itself.
        /// </summary>
        public static readonly AppSetting<string> SchemaDir = new AppSetting<string>(
            "SearchTemplatesSchemaDir",
            ""
        );
    }
}
