/*
 * Keeps a lazily parsed dictionary of values read from files in one watched directory. The
 * dictionary is shared through static state by every subclass and instance that uses the same K
 * and V. A FileSystemWatcher raises FilesChanged when a file with the main or an auxiliary
 * extension is created, changed, deleted or renamed, and changing the path or extension clears the
 * shared cache. GetCollection and GetElement go through ParseIfNotCached, which under CacheLock
 * either reuses the shared cache or calls the subclass's Parse to fill LocalCache and then
 * publishes it. The XML helpers wrap XmlSerializer reads and writes and schema validation, turning
 * InvalidOperationException into ParserException.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.Linq;
using PrivaVia.Utility;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using LocalizeFormatDelegate = PrivaVia.Utility.LocalizeFormatDelegate;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public abstract class FileWatchParser<K, V>
    {
        protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        protected static readonly ILog logger = LogManager.GetLogger(typeof(FileWatchParser<K, V>));
        protected static FileSystemWatcher Watcher;
        /// <summary>
        /// Shared parsed result for this K and V; null means it was never parsed or was cleared,
        /// and only ParseInternal sets it to a dictionary.
        /// </summary>
        private static Dictionary<K, V> Cache = null;
        /// <summary>
        /// Per-instance view that Parse must fill; ParseInternal copies it into the shared Cache,
        /// and readers use it after ParseIfNotCached.
        /// </summary>
        protected Dictionary<K, V> LocalCache;
        /// <summary>
        /// Guards Cache, the parse and clearing, so only one parse runs at a time for this K and V.
        /// </summary>
        protected static object CacheLock = new object();
        /// <summary>
        /// Also set from watcher threads without taking CacheLock; a true value forces the next
        /// ParseIfNotCached to reparse.
        /// </summary>
        public static bool FilesChanged { get; protected set; }
        public static event EventHandler OnCacheCleared;
        public static event EventHandler<OnFilesChangedArgs> OnFilesChanged;

        protected static string fileExtension;
        protected static string FileExtension
        {
            get { return fileExtension; }
            set
            {
                // The cache is cleared before the new extension is stored, so the next read parses
                // again and change events are matched against the new extension.
                if (value != fileExtension)
                {
                    ClearCache();
                    fileExtension = value;
                }
            }
        }
        /// <summary>
        /// For example, an extension of ".xml" gives "*.xml".
        /// </summary>
        protected static string ExtensionWildCard { get { return "*" + FileExtension; } }
        protected static List<string> AuxiliaryFileExtensions { get; set; }

        protected virtual string NotInCacheErrorMsg
        {
            get { return "Could not find key '{0}' in cache"; }
        }

        /// <summary>
        /// The watcher starts with no path and raises no events until TryCreateOrSetFileWatcherPath
        /// assigns a directory. Its "*.*" filter lets every file through, and OnFileChanged does
        /// the extension check. FilesChanged starts true so the first read always parses.
        /// </summary>
        static FileWatchParser()
        {
            FilesChanged = true;

            Watcher = new FileSystemWatcher();
            Watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.LastAccess;
            Watcher.Changed += new FileSystemEventHandler(OnChanged);
            Watcher.Created += new FileSystemEventHandler(OnChanged);
            Watcher.Deleted += new FileSystemEventHandler(OnChanged);
            Watcher.Renamed += new RenamedEventHandler(OnRenamed);
            Watcher.Filter = "*.*";
        }
        /// <summary>
        /// Explicit directory; when it is null or empty, DirectoryPath falls back to the app
        /// setting named by AppSettingDirKey.
        /// </summary>
        static string Path { get; set; }


        //When path is not set, default value from elsewhere in app is used, else the path from this is used.
        private static string AppSettingDirKey;
        private static string DefaultValueDir;
        /// <summary>
        /// The watcher is only pointed at a directory when both arguments are non-null.
        /// _directoryPath is not reset, so a directory that was already resolved stays in use.
        /// </summary>
        protected static void SetAppSettingsKeyAndDefaultValueDir(string appSettingDirKey, string defaultValueDir)
        {
            AppSettingDirKey = appSettingDirKey;
            DefaultValueDir = defaultValueDir; 
            if (appSettingDirKey != null && defaultValueDir != null)
                TryCreateOrSetFileWatcherPath();
        }
        protected static string SchemaPath { get; set; }
        protected static void SetPathAndDefaultValueDir(string path)
        {
            // A new path drops the memoized directory, so DirectoryPath resolves again, and clears
            // the cache so files from the old directory are not served. A null path clears but
            // does not touch the watcher.
            var pathChanged = Path != path;
            Path = path;
            if (pathChanged)
            {
                _directoryPath = null;
                ClearCache();
            }
            if (path != null) 
                TryCreateOrSetFileWatcherPath();
        }
        static string _directoryPath = null;
        public static string DirectoryPath
        {
            get
            {
                if (_directoryPath is null)
                {
                    // Resolved once and memoized until SetPathAndDefaultValueDir changes Path or
                    // the setter assigns a value; DefaultValueDir is passed as the fallback.
                    _directoryPath = PrivaVia.Utility.FileUtils.MapPathToBaseDir(!string.IsNullOrEmpty(Path) ? Path : ConfigurationManager.AppSettings[AppSettingDirKey], defaultValue: DefaultValueDir);
                }
                return _directoryPath;
            }
            set
            {
                // Assigning the same value does nothing; any other value re-points the watcher and
                // forces a reparse.
                if (_directoryPath == value)
                    return;
                _directoryPath = value;
                TryCreateOrSetFileWatcherPath();
                ClearCache();
            }
        }

        /// <summary>
        /// A null directory switches events off. Otherwise the directory is created if missing and
        /// the watcher path is assigned only when it differs. Any failure disables events and is
        /// logged rather than thrown, so file edits then go unnoticed until the path or extension
        /// changes.
        /// </summary>
        private static void TryCreateOrSetFileWatcherPath()
        {
            if (DirectoryPath == null)
                Watcher.EnableRaisingEvents = false;
            else
            {
                try
                {
                    if (!Directory.Exists(DirectoryPath))
                    {
                        Directory.CreateDirectory(DirectoryPath);
                    }
                    if (Watcher.Path != DirectoryPath)
                    {
                        logger.DebugFormat("Assigning path '{0}' to FileWatchParser {1}.", DirectoryPath, Watcher.GetType());
                        Watcher.Path = DirectoryPath;
                    }
                    Watcher.EnableRaisingEvents = true;
                }
                catch (Exception e)
                {
                    Watcher.EnableRaisingEvents = false;
                    logger.Error(string.Format("Could not create directory: {0} or set it as FileSystemWatcher path", DirectoryPath), e);
                }
            }
        }

        protected XmlSchemaValidationException SchemaException { get; set; }
        /// <summary>
        /// Rethrows every schema problem, so parsing a schema or validating a document stops at the
        /// first error instead of collecting warnings.
        /// </summary>
        protected ValidationEventHandler onValidationError = (sender, args) =>
        {
            throw args.Exception;
        };

        public FileWatchParser()
        {
        }

        /// <summary>
        /// Both the old and the new name are checked, so renaming a file into or out of the watched
        /// extension counts as a change.
        /// </summary>
        private static void OnRenamed(object sender, RenamedEventArgs e)
        {
            OnFileChanged(e.OldName);
            OnFileChanged(e.Name);
        }

        private static void OnChanged(object sender, FileSystemEventArgs e)
        {
            OnFileChanged(e.Name);
        }

        private static void OnFileChanged(string fileName)
        {
            // With no extension configured, no file event marks the cache stale.
            if (FileExtension is null)
                return;
            // Only the file name is lowercased, so extensions must be given in lowercase to match.
            // For example, "Guide.XML" becomes "guide.xml" and matches ".xml".
            if (
                AuxiliaryFileExtensions.DefaultEmpty()
                .Append(FileExtension)
                .Any(extension => fileName.ToLower().EndsWith(extension)
                )
            )
            {
                FilesChanged = true;
                // Raised on the watcher's thread with a null sender; the cache itself is only
                // dropped on the next read.
                OnFilesChanged?.Invoke(null, new OnFilesChangedArgs { FileName = fileName });
            }
        }

        /// <summary>
        /// Handlers of OnCacheCleared run while CacheLock is held.
        /// </summary>
        private static void ClearCache()
        {
            lock (CacheLock)
            {
                Cache = null;
                FilesChanged = true;
                OnCacheCleared?.Invoke(null, new EventArgs());
            }
        }

        public class CollectionResult<U>
        {
            public IEnumerable<U> Items { get; set; }
            public string[] Errors;
        }

        public virtual CollectionResult<V> GetCollection()
        {
            ParseIfNotCached();
            // Returns the instance's dictionary values directly rather than a copy.
            return new CollectionResult<V>() { Items = LocalCache.Values };
        }

        /// <summary>
        /// If throwOnMissingElements is true, a missing key throws ParserException with the
        /// localized message; otherwise a missing key yields default(V).
        /// </summary>
        public virtual V GetElement(K key, bool throwOnMissingElements = true)
        {
            ParseIfNotCached();
            if (throwOnMissingElements && !LocalCache.ContainsKey(key))
                throw new TaskGuideParsing.ParserException(_(NotInCacheErrorMsg, key));
            if (!LocalCache.ContainsKey(key))
                return default(V);
            try
            {
                return LocalCache[key];
            }
            catch (Exception e)
            {
                logger.Error(string.Format(NotInCacheErrorMsg, key), e);
                return default(V);
            }
        }

        /// <summary>
        /// Default hook: any pending change empties the shared cache before it is copied into
        /// LocalCache.
        /// </summary>
        protected virtual void HandleFilesChanged()
        {
            if (FilesChanged)
                ClearCache();
        }

        /// <summary>
        /// On the first call, FilesChanged is true, so the cache is cleared, LocalCache becomes
        /// null and Parse runs, returning true. On a later call with no changes, the shared cache
        /// is reused and false is returned. The result is true only when the shared cache was null,
        /// not when an override kept it and a reparse happened anyway.
        /// </summary>
        protected virtual bool ParseIfNotCached()
        {
            bool cacheJustParsed;
            lock (CacheLock)
            {
                HandleFilesChanged();
                LocalCache = Cache;
                cacheJustParsed = LocalCache == null;
                if (FilesChanged || cacheJustParsed)
                    ParseInternal();
            }
            return cacheJustParsed;
        }

        protected virtual void ParseInternal()
        {
            // The flag is reset before parsing, so a file event that arrives during Parse sets it
            // again and the next read reparses. If Parse throws, Cache keeps its previous value
            // (null after a clear), so the next read tries again.
            FilesChanged = false;
            Parse();
            Cache = LocalCache;
        }

        /// <summary>
        /// Must assign LocalCache; ParseInternal publishes whatever it holds.
        /// </summary>
        protected abstract void Parse();

        /// <summary>
        /// Only InvalidOperationException, the type XmlSerializer throws for bad input, is
        /// converted; its inner messages are appended in brackets, for example "Reading file
        /// 'a.xml' failed: outer (inner).". Other exceptions pass through unchanged.
        /// </summary>
        protected T ExecuteWithErrorHandling<T>(string filename, Func<T> f)
        {
            try
            {
                return f();
            }
            catch (InvalidOperationException e)
            {
                var exceptionMessage = e.Message;
                for (var ex = e.InnerException; ex != null; ex = ex.InnerException) {
                    exceptionMessage += " (" + ex.Message + ")";
                }
                exceptionMessage = $"Reading file '{filename}' failed: {exceptionMessage}.";
                throw new TaskGuideParsing.ParserException(exceptionMessage);
            }
        }

        /// <summary>
        /// Deserializes while holding serializerLock, so callers that share one XmlSerializer read
        /// one file at a time.
        /// </summary>
        protected T Deserialize<T>(string filename, XmlSerializer serializer, object serializerLock)
        {
            return ExecuteWithErrorHandling(filename, () => {
                lock (serializerLock)
                {
                    using (XmlReader reader = XmlReader.Create(filename))
                    {
                        var result = (T)serializer.Deserialize(reader);
                        return result;
                    }
                }
            });
        }

        /// <summary>
        /// Same as the overload above, but the settings can carry schema validation, for example
        /// from CreateXmlReaderSettings.
        /// </summary>
        protected T Deserialize<T>(string filename, XmlSerializer serializer, object serializerLock, XmlReaderSettings settings)
        {
            return ExecuteWithErrorHandling(filename, () => {
                lock (serializerLock)
                {
                    using (XmlReader reader = XmlReader.Create(filename, settings))
                    {
                        var result = (T)serializer.Deserialize(reader);
                        return result;
                    }
                }
            });
        }

        /// <summary>
        /// Not wrapped in ExecuteWithErrorHandling, so failures surface as raw exceptions. A
        /// missing resource gives a null stream, which XmlReader.Create rejects.
        /// </summary>
        protected T DeserializeEmbeddedResource<T>(Type resourceAssembly,string resourcePath, XmlSerializer serializer, XmlReaderSettings settings)
        {
            Stream stream = resourceAssembly.Assembly.GetManifestResourceStream(resourcePath);
            using (XmlReader reader = XmlReader.Create(stream, settings))
            {
                var result = (T)serializer.Deserialize(reader);
                return result;
            }
        }

        /// <summary>
        /// Builds validating settings in which schema read errors and a missing schema file become
        /// ParserException. Because onValidationError throws, any document that breaks the schema
        /// aborts deserialization. name only appears in the error message.
        /// </summary>
        protected XmlReaderSettings CreateXmlReaderSettings(string schemaName, string schemaPath, string name)
        {
            var settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            settings.Schemas.XmlResolver = new XmlUrlResolver();
            try {
                settings.Schemas.Add(ParseSchema(schemaPath, schemaName, onValidationError));
            } catch (XmlSchemaException e) {
                throw new TaskGuideParsing.ParserException(e.SourceUri + " is invalid. " + name + " will not be loaded.");
            } catch (FileNotFoundException e) {
                throw new TaskGuideParsing.ParserException(e.Message);
            }
            settings.ValidationEventHandler += onValidationError;
            return settings;
        }

        /// <summary>
        /// The schema file is located by combining schemaPath and schemaName.
        /// </summary>
        public XmlSchema ParseSchema(string schemaPath, string schemaName, System.Xml.Schema.ValidationEventHandler onValidationError)
        {
            using (XmlTextReader schemaReader = new XmlTextReader(System.IO.Path.Combine(schemaPath, schemaName)))
            {
                var schema = XmlSchema.Read(schemaReader, onValidationError);
                return schema;
            }
        }

        /// <summary>
        /// Counterpart of ExecuteWithErrorHandling for writes, with "Writing" in the message.
        /// </summary>
        private void ExecuteWriteWithErrorHandling(string filename, Action f)
        {
            try
            {
                f();
            }
            catch (InvalidOperationException e)
            {
                var exceptionMessage = e.Message;
                for (var ex = e.InnerException; ex != null; ex = ex.InnerException) {
                    exceptionMessage += " (" + ex.Message + ")";
                }
                exceptionMessage = $"Writing file '{filename}' failed: {exceptionMessage}.";
                throw new TaskGuideParsing.ParserException(exceptionMessage);
            }
        }

        /// <summary>
        /// A new instance is built on each access. CloseOutput means that disposing the writer
        /// closes the caller's MemoryStream, whose ToArray still works after closing. Output uses
        /// two-space indents and LF line endings.
        /// </summary>
        private XmlWriterSettings XmlWriterSettings => new XmlWriterSettings()
        {
            WriteEndDocumentOnClose = true,
            Indent = true,
            IndentChars = "  ",
            CloseOutput = true,
            NewLineHandling = NewLineHandling.Replace,
            NewLineChars = "\n"
        };

        /// <summary>
        /// A new XmlSerializer for T is created on every call; the lock only orders concurrent
        /// writers that share serializerLock.
        /// </summary>
        protected void Serialize<T>(string identifier, T input, MemoryStream serializedOutput, object serializerLock)
        {
            ExecuteWriteWithErrorHandling(identifier, () =>
            {
                lock (serializerLock)
                {
                    using (XmlWriter writer = XmlWriter.Create(serializedOutput, XmlWriterSettings))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(T));
                        serializer.Serialize(writer, input);
                    }
                }
            });
        }

        /// <summary>
        /// Reading starts at the stream's current position, so the caller must rewind data after
        /// writing to it.
        /// </summary>
        protected T Deserialize<T>(string title, MemoryStream data, XmlReaderSettings settings, object serializerLock)
        {
            return ExecuteWithErrorHandling(title, () =>
            {
                lock (serializerLock)
                {
                    using (XmlReader reader = XmlReader.Create(data, settings))
                    {
                        return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                    }
                }
            });
        }
    }
}
