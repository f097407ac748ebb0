using PrivaVia.Log;
using PrivaVia.Utility;
using System.IO;

namespace PrivaVia.FileHandling
{
    /// <summary>
    /// Unterstützt das Parsen und Caching einer (festen) Config-Datei
    /// </summary>
    /// <typeparam name="ParseType">Klasse, die als Ergebnis geliefert wird.</typeparam>
    public abstract class SingleFileWatchParser<ParseType> : FileWatchParser<ParseType, ParseType>
        where ParseType : class
    {
        protected static string _sourceFilename;

        private static string _sourcePath;

        /// <summary>
        /// Pfad auf die Config-Datei
        /// </summary>
        public static string SourcePath
        {
            get
            {
                return _sourcePath;
            }
            set
            {
                // The comparison uses the mapped path, so a value that maps to the current path
                // keeps the cache.
                var newPath = PrivaVia.Utility.FileUtils.MapPathToBaseDir(value, null, null);
                if (_sourcePath != newPath)
                {
                    // The cache is cleared before the new path is stored, and SourceDir then
                    // follows the new path.
                    ClearCache();
                    _sourcePath = newPath;
                    SourceDir = Path.GetDirectoryName(_sourcePath);
                }
            }
        }

        /// <summary>
        /// Liest den Pfad der Config-Datei sowie den Pfad zu den Schemadateien aus den übergebenen AppSettings.
        /// </summary>
        /// <param name="sourcePathAppSetting">AppSetting für Source-Pfad</param>
        /// <param name="schemaDirAppSetting">AppSetting für Schema-Pfad</param>
        /// <param name="defaultSourceFilename">SourceDateiname (ohne Pfad)</param>
        /// <param name="defaultSchemaDir">Default-Schema-Pfad</param>
        public static void SetAppSettingsKeysSingleFile(string sourcePathAppSetting, string schemaDirAppSetting, string defaultSourceFilename, string defaultSchemaDir = null)
        {
            // Null is passed for the source arguments here, and SourcePath is set separately
            // afterwards.
            SetAppSettingsKeys(null, schemaDirAppSetting, null, defaultSchemaDir);
            // The argument's value is used as the path itself. Only null falls back to
            // defaultSourceFilename.
            SourcePath = sourcePathAppSetting ?? defaultSourceFilename;
        }

        public ParseType GetResult()
        {
            return GetCache();
        }
    }
}
