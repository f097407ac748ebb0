using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using PrivaVia.Log;
using PrivaVia.Utility;

namespace PrivaVia.FileHandling
{
    /// <summary>
    /// Parses configuration files from SourceDir and caches the result until a file there changes.
    /// The cache, the watcher and the directories are static, so they are shared per closed type.
    /// </summary>
    /// <typeparam name="CacheType">Type handed out by GetCache.</typeparam>
    /// <typeparam name="ParseType">Type that Parse returns.</typeparam>
    public abstract class FileWatchParser<CacheType, ParseType> where ParseType : CacheType
    {
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(FileWatchParser<CacheType, ParseType>));

        protected static readonly FileSystemWatcher Watcher;
        private static readonly object CacheLock = new object();
        private static bool _cached;
        private static CacheType _cache;
        private static string _sourceDir;

        static FileWatchParser()
        {
            Watcher = new FileSystemWatcher { IncludeSubdirectories = true };
            Watcher.Changed += (sender, e) => ClearCache();
            Watcher.Created += (sender, e) => ClearCache();
            Watcher.Deleted += (sender, e) => ClearCache();
            Watcher.Renamed += (sender, e) => ClearCache();
        }

        /// <summary>
        /// Folder of the source files. Setting it points the watcher there, when the folder exists.
        /// </summary>
        public static string SourceDir
        {
            get { return _sourceDir; }
            set
            {
                _sourceDir = value;
                try
                {
                    Watcher.EnableRaisingEvents = false;
                    if (value != null && Directory.Exists(value))
                    {
                        Watcher.Path = value;
                        Watcher.EnableRaisingEvents = true;
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(string.Format("Could not watch '{0}'", value), e);
                }
            }
        }

        /// <summary>
        /// Folder of the schemas that CreateXmlReaderSettings validates against.
        /// </summary>
        public static string SchemaDir { get; set; }

        /// <summary>
        /// Sets SourceDir and SchemaDir to the given paths, each mapped to the base directory; a
        /// null path falls back to its default. Clears the cache.
        /// </summary>
        public static void SetAppSettingsKeys(string sourceDir, string schemaDir, string defaultSourceDir, string defaultSchemaDir)
        {
            ClearCache();
            SourceDir = FileUtils.MapPathToBaseDir(sourceDir, null, defaultSourceDir);
            SchemaDir = FileUtils.MapPathToBaseDir(schemaDir, null, defaultSchemaDir);
        }

        /// <summary>
        /// Drops the cached result, so the next GetCache parses again.
        /// </summary>
        public static void ClearCache()
        {
            lock (CacheLock)
            {
                _cached = false;
                _cache = default(CacheType);
            }
        }

        /// <summary>
        /// The cached result, parsed first when there is none. A Parse that throws leaves the cache
        /// empty.
        /// </summary>
        public CacheType GetCache()
        {
            lock (CacheLock)
            {
                if (!_cached)
                {
                    _cache = Parse();
                    _cached = true;
                }
                return _cache;
            }
        }

        protected abstract ParseType Parse();

        /// <summary>
        /// Reader settings that validate against schemaName in SchemaDir; a validation error throws.
        /// </summary>
        protected XmlReaderSettings CreateXmlReaderSettings(string schemaName)
        {
            var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            settings.Schemas.Add(null, Path.Combine(SchemaDir ?? "", schemaName));
            settings.ValidationEventHandler += (sender, args) => throw args.Exception;
            return settings;
        }
    }
}
