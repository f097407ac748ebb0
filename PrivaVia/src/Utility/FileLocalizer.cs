/*
 * Loads translation dictionaries from a folder tree and uses them to translate strings at runtime.
 * Each language lives in a subfolder with a dict-details.xml whose code becomes the language id.
 * The root folder can also hold the default language. Every language gets a
 * LazyLoadedLanguageDictionary that reads its files only on the first lookup. Localize calls flow
 * through Localize2 into DoTranslate, which picks the requested, current or default language and
 * strips a '#' context suffix when the full key is missing. Untranslated texts are appended to
 * extract.txt and announced through the static NewExtractEntry event. Until Init has run, the
 * language table stays null and texts come back unchanged.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PrivaVia.Log;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Utility.Localization;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using PrivaVia.Utility.Localization.Models;

namespace PrivaVia.Utility
{
    /// <summary>
    /// Instances are normally reached through the lazily built Default property. The public
    /// constructor calls Init only when its folder exists.
    /// </summary>
    public class FileLocalizer
    {

        /// <summary>
        /// Deserialized from dict-details.xml, whose root element is named Dictionary. LanguageCode
        /// becomes the key of both DictionaryDetails and the language table, so the code in the
        /// XML, not the folder name, decides the language id.
        /// </summary>
        [XmlRoot("Dictionary")]
        public class DictionaryDetailsInfo
        {
            public string LanguageName { get; set; }
            public string LanguageCode { get; set; }
        }

        private static Lazy<ILog> logger = new Lazy<ILog>(() => LogManager.GetLogger(typeof(FileLocalizer)));
        /// <summary>
        /// A line is a comment only when its very first character is '#'. A key that merely
        /// contains '#' later on is still read as data.
        /// </summary>
        private const char CommentSymbol = '#';
        /// <summary>
        /// When a text ends with this suffix, DoTranslate removes it before the lookup and turns
        /// off extract writing for that call only.
        /// </summary>
        public const string DontPutInExtractFileMarker = "{noext}";
		/// <summary>
		/// Static, so one lock serializes extract-file reading and appending, and the
		/// ExtractedTexts updates, for every localizer instance in the process.
		/// </summary>
		private static object Locker = new object();
		/// <summary>
		/// Texts made only of the ASCII digits 0-9, such as "2024" or "15", are never written to
		/// the extract file.
		/// </summary>
		private static Regex AllNumbersRegex = new Regex("^[0-9]+$", RegexOptions.Compiled);

        /// <summary>
        /// Global switch checked just before an extract line would be written. When false, missing
        /// texts are still looked up but nothing is appended or raised.
        /// </summary>
        public static bool WriteExtractFile { get; set; } = true;

        /// <summary>
        /// Describes where one language's files sit. GetLanguages fills it from the language id,
        /// using either the root folder or a subfolder named after the id.
        /// </summary>
        public class Language
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Filename { get; set; }
            public string RelPath { get; set; }
            public string DetailsFilename { get; set; }
            public string DetailsRelPath { get; set; }
            public string Directory { get; set; }

            public override string ToString()
            {
                // Name is null when no details entry exists for the id, so the type name is shown
                // instead.
                return Name ?? base.ToString();
            }

            /// <summary>
            /// Copies only Id and Name; the path fields are dropped.
            /// </summary>
            public static implicit operator LanguageIdentifier(Language language)
            {
                return new LanguageIdentifier() { Id = language.Id, Name = language.Name };
            }
        }

        /// <summary>
        /// Carries the text as it was passed in, context suffix included, plus the language id
        /// used, which falls back to DefaultLanguageId when none was resolved.
        /// </summary>
        public class NewExtractEntryEventArgs : EventArgs
        {

            public string Key;
            public string LanguageId;

            public NewExtractEntryEventArgs(string key, string languageId)
            {
                Key = key;
                LanguageId = languageId;
            }

        }

        public interface ILanguageService
        {
            string CurrentLanguage { get; set; }
        }

        /// <summary>
        /// Wraps one language's key-to-translation map. No file is read until a member that touches
        /// Dictionary runs, and ResetDictionary can discard the map so the next access rereads the
        /// files.
        /// </summary>
        public class LazyLoadedLanguageDictionary
        {
            private Lazy<Dictionary<string, string>> LazyDictionary { get; set; }
            private Dictionary<string, string> Dictionary => LazyDictionary.Value;
            private string LanguageRelPath { get; set; }
            private FileLocalizer Localizer { get; set; }
            /// <summary>
            /// Each time an instance is built, ignore.txt is reread into the owning localizer's
            /// IgnoredTexts. With several languages, the list is therefore refreshed once per
            /// language during Init.
            /// </summary>
            public LazyLoadedLanguageDictionary(FileLocalizer localizer, string languageRelPath)
            {
                LanguageRelPath = languageRelPath;
                Localizer = localizer;
                // ignoreLock is static, so all instances, across all localizers, share it while
                // replacing IgnoredTexts.
                lock (ignoreLock)
                {
                    Localizer.IgnoredTexts = Localizer.ReadListFrom(Path.Combine(Localizer.RootPath, "ignore.txt"));
                }
                ResetDictionary();
            }
            /// <summary>
            /// Becomes true once ContainsKey, the indexer, Count, GetKeys or AddDictionaryEntry has
            /// forced the load.
            /// </summary>
            public bool IsLoaded => LazyDictionary.IsValueCreated;
            public bool ContainsKey(string key) => Dictionary.ContainsKey(key);
            public string this[string key] => Dictionary[key];
            public int Count => Dictionary.Count;
            public IEnumerable<string> GetKeys() => Dictionary.Keys;
            /// <summary>
            /// Also drops entries added at runtime through AddDictionaryEntry. The new Lazy uses
            /// the default thread-safe mode, so concurrent first accesses run LoadDictionary once.
            /// </summary>
            public void ResetDictionary() => LazyDictionary = new Lazy<Dictionary<string, string>>(LoadDictionary);

            /// <summary>
            /// Reads three sources into one map in a fixed order: *.safe.txt additional files, then
            /// dict.txt, then *.unsafe.txt. Because each read overwrites existing keys, a key in an
            /// unsafe file beats dict.txt, which beats a safe file. The extract list is refreshed
            /// between the second and third steps.
            /// </summary>
            private Dictionary<string, string> LoadDictionary()
            {
                // Path.Combine skips empty parts. With AdditionalDictionariesPath "" and a
                // root-folder language (LanguageRelPath ""), this resolves to RootPath itself.
                string additionalDictionariesDir = Path.Combine(Localizer.RootPath, FileLocalizer.AdditionalDictionariesPath,
                    LanguageRelPath);
                logger.Value.DebugFormat("Loading additional dictionary files from {0}", additionalDictionariesDir);
                var dict = new Dictionary<string, string>();

                if (Directory.Exists(additionalDictionariesDir))
                {
                    var safeAdditionalFiles = Directory.GetFiles(
                    additionalDictionariesDir,
                    "*.safe.txt");
                    foreach (string dictFilename in safeAdditionalFiles)
                        ReadDictFrom(dictFilename, dict);
                }

                ReadDictFrom(Path.Combine(Localizer.RootPath, LanguageRelPath, "dict.txt"), dict);

                lock(FileLocalizer.Locker)
                {
                    // This runs inside the lazy load, so the first lookup in any language
                    // refreshes the shared extract list from extract.txt. DoTranslate depends on
                    // this: its dict.ContainsKey call forces the load before ExtractedTexts is
                    // used.
                    Localizer.ExtractedTexts = Localizer.ReadListFrom(Localizer.ExtractPath);
                }

                if (Directory.Exists(additionalDictionariesDir))
                {
                    var unsafeAdditionalFiles = Directory.GetFiles(
                        additionalDictionariesDir,
                        "*.unsafe.txt");
                    foreach (string dictFilename in unsafeAdditionalFiles)
                        ReadDictFrom(dictFilename, dict);
                }

                return dict;
            }

            /// <summary>
            /// Changes only the in-memory map; nothing is written to disk. Returns false and keeps
            /// the old value when the key already exists. The entry is lost on the next reset.
            /// </summary>
            public bool AddDictionaryEntry(string key, string value)
            {
                if (Dictionary.ContainsKey(key))
                {
                    return false;
                }else
                {
                    Dictionary[key] = value;
                    return true;
                }
            }

            /// <summary>
            /// Expects key, tab, value per line; any columns after the second are ignored. Key and
            /// value are trimmed, then unescaped, so a key written as Line\nTwo becomes two lines
            /// joined by a newline. A missing file is silently skipped.
            /// </summary>
            private void ReadDictFrom(string dictfilename, Dictionary<string, string> res)
            {
                if (!File.Exists(dictfilename))
                    return;

                using (StreamReader reader = new StreamReader(dictfilename, Encoding.Default))
                {
                    logger.Value.DebugFormat("Reading dictionary file {0}.", dictfilename);

                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // An empty line passes this check but splits into one part, so the length
                        // test below drops it.
                        if (line != "" && line[0] == CommentSymbol)
                            continue;

                        string[] parts = line.Split('\t');
                        if (parts.Length >= 2)
                            res[UnEscapeStr(parts[0].Trim())] = UnEscapeStr(parts[1].Trim());
                    }
                }

            }
            private static object ignoreLock = new object();
        }

        private static string UICulture
        {
            get
            {
                return AppSettingsProvider.Get("UICulture");
            }
        }


        /// <summary>
        /// When set, Default uses this folder instead of the LocalizeFileDir setting.
        /// </summary>
        public static string LocalizationFolderPath { get; set; } = null;

        /// <summary>
        /// When true, Default is built with the private constructor, with no RootPath and no
        /// language table. For example, Localize("Save#menu") then returns "Save", because
        /// DoTranslate passes the text through and Localize2 strips the context.
        /// </summary>
        public static bool DisableLocalization { get; set; } = false;

        private static string _additionalDictionariesPath = null;

        /// <summary>
        /// May be assigned at most once, and only before any read. The getter turns null into "",
        /// so a set after the first get throws InvalidOperationException.
        /// </summary>
        public static string AdditionalDictionariesPath {
            get
            {
                if (_additionalDictionariesPath == null)
                    _additionalDictionariesPath = "";
                return _additionalDictionariesPath;
            }
            set
            {
                if (_additionalDictionariesPath == null)
                    _additionalDictionariesPath = value;
                else
                    throw new InvalidOperationException("AdditionalDictionariesPath should be set (at most once) before first use.");
            }
        }

        public string RootPath { get; set; }
        public bool ReportMissingText { get; set; }
        public string ExtractPath { get; private set; }
        public static readonly MergeableAppSetting<string> LocalizeFileDir = new MergeableAppSetting<string>("LocalizeFileDir", x => x, "");
        private static FileLocalizer _default;
        /// <summary>
        /// Both branches cache the instance in _default. The enabled branch rebuilds it on every
        /// access while RootPath is null, which happens whenever the chosen folder did not exist
        /// when the instance was built.
        /// </summary>
        public static FileLocalizer Default
        {
            get
            {
                if (DisableLocalization)
                {
                    if (_default == null)
                        _default = new FileLocalizer();

                    return _default;
                }
                else
                {
                    //_default may be null, in which case we need a new one. But we must not reinitialize LocalizationFolderPath just because we are reinitializing, since this path comes from an app setting.
                    if (_default == null || _default.RootPath == null)
                    {
                        string localizerRoot = LocalizationFolderPath;
                        if (localizerRoot == null)
                        {
                            // The setting value is mapped against the application's base directory
                            // before use. LocalizationFolderPath, when set, is used as given.
                            localizerRoot = LocalizeFileDir;
                            localizerRoot = FileUtils.MapPathToBaseDir(localizerRoot);
                            logger.Value.DebugFormat("FileLocalizer path = {0}", localizerRoot);
                        }
                        _default = new FileLocalizer(localizerRoot);
                    }

                    return _default;
                }
            }

            // Replaces the cached instance. The enabled-branch getter still replaces it if its
            // RootPath is null.
            set { _default = value; }
        }

        /// <summary>
        /// Matches by string object identity, not content, and holds the string weakly. An equal
        /// string built elsewhere, or one that trimming has turned into a new instance, will not
        /// match.
        /// </summary>
        private System.Runtime.CompilerServices.ConditionalWeakTable<string,object> NoAutoLocalizeStrings = new System.Runtime.CompilerServices.ConditionalWeakTable<string, object>();

        /// <summary>
        /// Maps a language id to its lazily loaded dictionary. It stays null until Init, and every
        /// lookup method checks or relies on it.
        /// </summary>
        private Dictionary<string, LazyLoadedLanguageDictionary> Dictionary = null;
        /// <summary>
        /// Texts already present in extract.txt, kept so that the same missing text is not appended
        /// twice.
        /// </summary>
        private HashSet<string> ExtractedTexts = null;
        private HashSet<string> IgnoredTexts = null;
        //Before 2014-02-10 the database default language was stored in the root of the dictionaries folder, and other languages in sub-folders named by the languages' IDs.
        //After the change the serparate sub-folders were used for all languages (including the old default one).
        public bool DefaultLanguageInRootFolder { get; } = true;

        /// <summary>
        /// Used only for disabled localization. All paths and tables stay null, so translation is a
        /// pass-through.
        /// </summary>
        private FileLocalizer() { }

        /// <summary>
        /// If the folder does not exist, RootPath stays null and Init is skipped. The instance then
        /// returns texts untranslated, and Default will try again on its next access.
        /// </summary>
        public FileLocalizer(string pathToLocalizeDir, bool defaultLanguageInRootFolder = true, string defaultLanguageId = null)
        {
            DefaultLanguageInRootFolder = defaultLanguageInRootFolder;
            DefaultLanguageId = defaultLanguageId;
            logger.Value.DebugFormat("Opening localizer from {0}",pathToLocalizeDir);
            if (Directory.Exists(pathToLocalizeDir))
            {
                RootPath = pathToLocalizeDir;
                Init();
            }
        }

        /// <summary>
        /// Two hash strings joined together. The result changes when any language's dict.txt or
        /// ignore.txt changes.
        /// </summary>
        public string HaveMd5
        {
            get { return DictMd5 + IgnoreMd5; }
        }

        /// <summary>
        /// Hashes each language's dict.txt in GetLanguages order, which is sorted by id, and joins
        /// the file hashes with '.'. The joined string is then hashed again. For two languages with
        /// file hashes a and b, the input is "a.b.".
        /// </summary>
        private string DictMd5
        {
            get
            {
                logger.Value.DebugFormat("Start calculating dict MD5");
                string res = "";

                foreach(Language language in GetLanguages())
                {
                    FileInfo info = new FileInfo(language.Filename);
                    string fileMd5 = MD5.CalculateFileHash(info, "");
                    res = $"{res}{fileMd5}.";
                }

                string resMd5 = MD5.CalculateMD5String(res);
                logger.Value.DebugFormat("End calculating dict MD5");
                return resMd5;
            }
        }

        private string _ignoreMd5;
        /// <summary>
        /// Keeps the last hash it computed. If ignore.txt or RootPath is missing, the previous
        /// value is returned, which is null when none was ever computed.
        /// </summary>
        private string IgnoreMd5
        {
            get
            {
                if (!string.IsNullOrEmpty(RootPath))//May not be true in customer
                {
                    string ignoreFile = Path.Combine(RootPath, "ignore.txt");
                    if (File.Exists(ignoreFile))
                    {
					    using (StreamReader reader = new StreamReader(ignoreFile, Encoding.Default))
					    {
						    string ignore_md5 = MD5.CalculateMD5String(reader.ReadToEnd());
						    if (_ignoreMd5 != ignore_md5)
						    {
							    _ignoreMd5 = ignore_md5;
						    }
					    }
                    }
                }

                return _ignoreMd5;
            }
        }

        private Dictionary<string, DictionaryDetailsInfo> DictionaryDetails { get; set; }

        /// <summary>
        /// Returns the language code for a folder, or null when the folder is not a language. A
        /// details file always wins. Without one, and only when the details file is not required, a
        /// dict.txt alone registers the code "UNKNOWN".
        /// </summary>
        private string LoadDictionaryDetails(string languageDir, bool requireDetailsFile)
        {
            if (DictionaryDetails == null)
                DictionaryDetails = new Dictionary<string, DictionaryDetailsInfo>();

            string dictFile = Path.Combine(languageDir, "dict.txt");
            string detailsFile = Path.Combine(languageDir, "dict-details.xml");
            if (File.Exists(detailsFile))
            {
                logger.Value.DebugFormat("Loading dictionary details from '{0}'", detailsFile);
                using (StreamReader reader = new StreamReader(detailsFile))
                {
                    DictionaryDetailsInfo details = XmlSerializerSingleton<DictionaryDetailsInfo>.Deserialize(reader);
                    // A later folder carrying the same code replaces the earlier details entry.
                    DictionaryDetails[details.LanguageCode] = details;
                    return details.LanguageCode;
                }
            } else if (!requireDetailsFile && File.Exists(dictFile))
            {
                DictionaryDetailsInfo details = new DictionaryDetailsInfo() { LanguageCode = "UNKNOWN", LanguageName = "UNKNOWN" };
                DictionaryDetails[details.LanguageCode] = details;
                return details.LanguageCode;
            } else
            {
                logger.Value.DebugFormat("Dictionary details file '{0}' not found", detailsFile);
                return null;
            }
		}

        public string DefaultLanguageId { get; private set; }

        public ILanguageService LanguageService { get; set; }

        /// <summary>
        /// Needs Init to have run. Unlike HasLoadedLanguage, it does not guard against a null table
        /// or a null id.
        /// </summary>
        public bool HasLanguage(string languageId)
        {
            return Dictionary.ContainsKey(languageId);
        }

        /// <summary>
        /// An unknown id does nothing. A known one has its map discarded and reloaded from files on
        /// the next lookup.
        /// </summary>
        public void ResetLanguage(string languageId)
        {
            LazyLoadedLanguageDictionary lazyLanguageDictionary;
            if (Dictionary.TryGetValue(languageId, out lazyLanguageDictionary))
                lazyLanguageDictionary.ResetDictionary();
        }

        /// <summary>
        /// Recreates dictionary object for current language.
        /// </summary>
        public void ResetCurrentLanguage()
        {
            // Requires LanguageService to be set. A null current language reaches TryGetValue,
            // which throws for a null key.
            ResetLanguage(LanguageService.CurrentLanguage);
        }

        /// <summary>
        /// Recreates dictionary objects for all loaded languages.
        /// For performance reasons this functions should be used with care.
        /// </summary>
        public void ResetAllLanguages()
        {
            foreach (LazyLoadedLanguageDictionary lazyLanguageDictionary in Dictionary.Values)
                lazyLanguageDictionary.ResetDictionary();
        }

        /// <summary>
        /// Returns an empty list before Init. Otherwise it returns one entry per registered
        /// language, with paths built from the id.
        /// </summary>
        public IList<Language> GetLanguages()
        {
            var languages = new List<Language>();
            if (Dictionary == null)
                return languages;

            string languageName;


            foreach (string languageId in Dictionary.Keys)
            {
                languageName = null;
                if (DictionaryDetails.ContainsKey(languageId))
                    languageName = DictionaryDetails[languageId].LanguageName;
	            // The default language points at files in RootPath itself. Every other language
	            // points at a subfolder named after its id.
	            if (DefaultLanguageInRootFolder && IsDefaultLanguage(languageId))
	            {
		            languages.Add(new Language()
		            {
			            Id = languageId,
			            Name = languageName,
			            Filename = Path.Combine(RootPath, "dict.txt"),
			            RelPath = "dict.txt",
			            DetailsFilename = Path.Combine(RootPath, "dict-details.xml"),
			            DetailsRelPath = "dict-details.xml",
			            Directory = RootPath
		            });
	            } else
	            {
		            languages.Add(new Language()
		            {
			            Id = languageId,
			            Name = languageName,
			            Filename = Path.Combine(RootPath, languageId, "dict.txt"),
			            RelPath = Path.Combine(languageId, "dict.txt"),
			            DetailsFilename = Path.Combine(RootPath, languageId, "dict-details.xml"),
			            DetailsRelPath = Path.Combine(languageId, "dict-details.xml"),
			            Directory = Path.Combine(RootPath, languageId)
		            });
                }
            }

            // Sorted with string.CompareTo, which is culture-sensitive under the current culture.
            // DictMd5 depends on this order.
            languages.Sort((a, b) => a.Id.CompareTo(b.Id));

            return languages;
        }

        /// <summary>
        /// Adds only to the default language. DefaultLanguageId must name a registered language, or
        /// the lookup throws.
        /// </summary>
        public bool AddDictionaryEntry(string key, string value)
        {
            bool result = Dictionary[DefaultLanguageId].AddDictionaryEntry(key, value);

            return result;
        }

        /// <summary>
        /// Safe to call before Init or with a null id, returning false. It never forces a load.
        /// </summary>
        public bool HasLoadedLanguage(string languageId)
        {
            if (languageId == null || Dictionary == null
                || !Dictionary.ContainsKey(languageId))
                return false;

            return Dictionary[languageId].IsLoaded;
        }

        /// <summary>
        /// Deletes the language's folder from disk but leaves its entry in the language table. The
        /// default language's folder is never deleted. IOException is logged and swallowed; other
        /// exceptions propagate.
        /// </summary>
        public void DeleteLanguage(string languageId)
        {
            try
            {
                string remainingPath = RootPath;
                if (!IsDefaultLanguage(languageId))
                {
                    remainingPath = Path.Combine(RootPath, languageId);
                    logger.Value.DebugFormat("Delete language folder '{0}' and its files", remainingPath);
                    Directory.Delete(remainingPath, true);
                }
            }
            catch (IOException ex)
            {
                logger.Value.Error("Could not delete language folder", ex);
            }

        }

        /// <summary>
        /// When DefaultLanguageId is null, a null argument also counts as the default language.
        /// </summary>
        public bool IsDefaultLanguage(string languageId)
        {
            return (languageId == DefaultLanguageId);
        }

        /// <summary>
        /// Returns the first column of every line, trimmed and unescaped, as a set. Unlike
        /// dictionary files, it reads UTF-8. A blank line adds the empty string. A missing file
        /// gives an empty set.
        /// </summary>
        private HashSet<string> ReadListFrom(string dictfilename)
        {
            HashSet<string> res = new HashSet<string>();
            if (!File.Exists(dictfilename))
                return res;

            using (StreamReader reader = new StreamReader(dictfilename, Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line != "" && line[0] == CommentSymbol)
                        continue;

                    string[] parts = line.Split('\t');
                    if (parts.Length >= 1)
                        res.Add(UnEscapeStr(parts[0].Trim()));
                }
            }

            return res;
        }

        /// <summary>
        /// The table must exist before LazyLoadAllDictionaries fills it. ExtractPath must be set
        /// before any lazy load, because loading reads extract.txt. LoadCulture changes only the
        /// calling thread's cultures.
        /// </summary>
        public void Init()
        {
            logger.Value.DebugFormat("Loading dictionary files from {0}", RootPath);
            ReportMissingText = true;
            ExtractPath = Path.Combine(RootPath, "extract.txt");

            //Read language files
            Dictionary = new Dictionary<string, LazyLoadedLanguageDictionary>();
            LazyLoadAllDictionaries();

            LoadCulture();
        }

        /// <summary>
        /// Clears the in-memory list and removes extract.txt. File.Delete does not throw when the
        /// file is already gone.
        /// </summary>
        public void ResetExtract()
        {
            if (ExtractedTexts != null)
                ExtractedTexts.Clear();
            File.Delete(ExtractPath);
        }

        public delegate void NewExtractEntryHandler(object sender, NewExtractEntryEventArgs e);
        /// <summary>
        /// Static, so handlers receive extract entries raised by every FileLocalizer instance, not
        /// just the one they were registered through.
        /// </summary>
        public static event NewExtractEntryHandler NewExtractEntry;


        [CanBeNull]
        private NewExtractEntryHandler newExtractEntryHandler { get; set; }
        /// <summary>
        /// Only the latest handler is remembered. Calling this twice leaves the first handler
        /// subscribed after StopServerExtractChecker.
        /// </summary>
        public void StartServerExtractChecker(Action<object, NewExtractEntryEventArgs> extractFunc)
        {
            newExtractEntryHandler = new NewExtractEntryHandler(extractFunc);
            NewExtractEntry += newExtractEntryHandler;
        }

        public void StopServerExtractChecker()
        {
            // Unsubscribes the remembered handler and forgets it, so a second call does nothing.
            if (NewExtractEntry != null && newExtractEntryHandler != null)
            {
                NewExtractEntry -= newExtractEntryHandler;
                newExtractEntryHandler = null;
            }
        }

        /// <summary>
        /// Forces the default language even when LanguageService reports another one.
        /// </summary>
        public string LocalizeWithDefaultLanguageId(string text, params object[] args)
        {
            return Localize2(true, DefaultLanguageId, text, args).Item1;
        }

        public string LocalizeToLanguage(LanguageIdentifier language, string text, params object[] args)
        {
            return Localize2(true, language.Id, text, args).Item1;
        }

        public string Localize(string text, params object[] args)
        {
            return Localize(true, text, args);
        }

        public LocalizeDetailedResult LocalizedDetailedResult(string text, params object[] args)
        {
            // Exposes the full tuple from Localize2: the text, whether the dictionary path ran the
            // context logic, and whether a translation or a no-localize rule produced the result.
            var (result, triggeringExtractFile, wasLocalized) = Localize2(true, null, text, args);
            return new LocalizeDetailedResult(result, triggeringExtractFile, wasLocalized);
        }

        public string Localize(bool enableTrim, string text, params object[] args)
        {
            return Localize2(enableTrim, null, text, args).Item1;
        }

        (string, bool, bool) Localize2(bool enableTrim, string languageId, string text, params object[] args)
        {
            // Returns (text, triggeringExtractFile, wasLocalized). Null or whitespace-only input
            // gives "". A no-localize string is returned as is with wasLocalized true, as is one
            // ending in {noloc}, with that suffix cut, so "Id{noloc}" gives "Id". Arguments are
            // formatted only when supplied, so braces in an argument-free text are never parsed.
            if (text != null && enableTrim)
                text = text.Trim();
            if (String.IsNullOrEmpty(text))
                return ("", false, false);

            if (NoAutoLocalizeStrings.TryGetValue(text, out var _))
                return (text, false, true);

            if (text.EndsWith("{noloc}"))
            {
                int p = text.LastIndexOf("{noloc}");
                return (text.Substring(0, p), false, true);
            }

            var (value, triggeringExtractFile, wasLocalized) = DoTranslate(text, languageId, true);

            // When DoTranslate already handled the context, its result is kept as is, so a
            // translation containing '#' is not cut. Otherwise the context is stripped here, so
            // "Save#menu" without any dictionary still becomes "Save".
            if (!triggeringExtractFile)
            {
                //No context separator in default language
                value = StripContext(value, out string context);
            }

            if (args.Length > 0)
                return (string.Format(value, args), triggeringExtractFile, wasLocalized);
            else
                return (value, triggeringExtractFile, wasLocalized);
        }

        (string, bool, bool) DoTranslate(string text, string languageId, bool useExtractFile)
        {
            // Returns (text, triggeringExtractFile, wasLocalized). textWithContext keeps the
            // caller's text, context suffix included, because that full form is what gets written
            // to the extract file.
            var triggeringExtractFile = false;
            var wasLocalized = false;

            string textWithContext = text;
            if (text.EndsWith(DontPutInExtractFileMarker))
            {
                useExtractFile = false;

                int p = text.LastIndexOf(DontPutInExtractFileMarker);
                text = text.Substring(0, p);
            }

            // A null id means the current language, and an id with no dictionary falls back to the
            // default language. With no default either, dict stays null and the text is returned
            // unchanged.
            if (languageId == null)
                languageId = LanguageService?.CurrentLanguage;

            //Dictionary raden är null om den inte är definierad pga vi har minimerat DE och kör LocalWebserver
            LazyLoadedLanguageDictionary dict = null;
            if (Dictionary != null)
            {
                if ((languageId == null || !Dictionary.TryGetValue(languageId, out dict)) && DefaultLanguageId != null)
                    Dictionary.TryGetValue(DefaultLanguageId, out dict);
            }

            // IgnoredTexts is filled when a language dictionary is created, and ExtractPath is set
            // by Init. Without both, no lookup is attempted.
            if (dict != null && IgnoredTexts != null && ExtractPath != null)
            {
                // The full text, context included, is tried first. For "Open#menu", a "Open#menu"
                // key wins. Otherwise the text is cut to "Open" with context "menu" and "Open" is
                // tried. A text like "C## x" has no context, so after "##" becomes "#" no second
                // lookup is made.
                if (dict.ContainsKey(text))
                {
                    text = dict[text];
                    wasLocalized = true;
                    triggeringExtractFile = true;
                }
                else if (text.Contains("#"))
                {
                    text = StripContext(text, out string context);
                    triggeringExtractFile = true;

                    if (context != null)
                    {
                        if (dict.ContainsKey(text))
                        {
                            text = dict[text];
                            wasLocalized = true;
                        }
                    }
                }

                if (!wasLocalized)
                {
                    // The ignore and digit checks use the stripped text. useExtractFile is false
                    // for TryLocalize and for texts ending in the no-extract marker.
                    if (useExtractFile && !IgnoredTexts.Contains(text) && !AllNumbersRegex.IsMatch(text))
                    {
	                    lock (Locker)
	                    {
		                    if (ReportMissingText || dict.Count > 0) //dict.Count>0 for det att vi bara ska spara undan saker när vi bootat upp
		                    {
			                    if (WriteExtractFile && !ExtractedTexts.Contains(text))
                                {
				                    // Opens and appends one UTF-8 line per new text: the escaped
				                    // original text, a tab, and the language id. The event is
				                    // raised while Locker is still held, so other threads wanting
				                    // to write wait until the handlers finish.
				                    using (StreamWriter writer = new StreamWriter(ExtractPath, true, System.Text.Encoding.UTF8))
				                    {
					                    writer.WriteLine(EscapeStr(textWithContext) + "\t" + (languageId ?? DefaultLanguageId));
					                    OnNewExtractEntry(new FileLocalizer.NewExtractEntryEventArgs(textWithContext,
						                    languageId ?? DefaultLanguageId));
				                    }

				                    // The in-memory set records the stripped text, which is what
				                    // the duplicate check above compares against.
				                    ExtractedTexts.Add(
					                    text);
			                    }
		                    }
	                    }
                    }
                }
            }

            return (text, triggeringExtractFile, wasLocalized);
        }

        /// <summary>
        /// Never writes to the extract file or raises the event. It uses the current language and
        /// is true only when a dictionary key matched.
        /// </summary>
        public bool TryLocalize(string text)
        {
            var (value, triggeringExtractFile, wasLocalized) = DoTranslate(text, null, false);
            return wasLocalized;
        }

        /// <summary>
        /// Splits at the first single '#', then turns each remaining "##" in the text part into
        /// "#". For "A##B#ctx", the split is at index 4, giving context "ctx" and text "A#B".
        /// Context is null when there is no single '#'.
        /// </summary>
        string StripContext(string text, out string context)
        {
            int? separatorPositionMaybe = GetContextSplitPosition(text);
            if (separatorPositionMaybe.HasValue)
            {
                context = text.Substring(separatorPositionMaybe.Value + 1);
                text = text.Substring(0, separatorPositionMaybe.Value);
            }
            else
                context = null;

            text = text.Replace("##", "#");
            return text;
        }

        /// <summary>
        /// Reverses the escapes written into dictionary and extract files: \t, \n and \r become
        /// control characters, and a doubled backslash becomes a single one.
        /// </summary>
        public static string UnEscapeStr(string s)
        {
            s = s.Replace("\\t", "\t");
            s = s.Replace("\\n", "\n");
            s = s.Replace("\\r", "\r");
            s = s.Replace("\\\\", "\\");
            return s;
        }

        public static string EscapeStr(string s)
        {
            // Backslashes are doubled before the tab, CR and LF replacements, so the backslashes
            // those replacements add are not doubled again.
            s = s.Replace("\\", "\\\\");
            s = s.Replace("\t", "\\t");
            s = s.Replace("\r", "\\r");
            s = s.Replace("\n", "\\n");
            return s;
        }

        /// <summary>
        /// Returns the index of the first '#' not paired with a following '#'. Pairs are skipped
        /// two characters at a time. A lone trailing '#' counts: "Save#" gives 4, and the caller
        /// then sees an empty, non-null context.
        /// </summary>
        public static int? GetContextSplitPosition(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '#')
                {
                    if (i < text.Length - 1 && text[i + 1] == '#')
                        i++;//skip
                    else
                        return i;
                }
            }

            return null;
        }

        /// <summary>
        /// Odd "request variable" method that returns a dictionary of
        /// all localizable strings on the server that are tagged
        /// with the given context parameter.
        /// </summary>
        public Dictionary<string, string> GetTextsWithContext(string context, string languageId = null, bool stripContext = false)
        {
            // Selects dictionary keys whose context equals the argument exactly (ordinal), mapping
            // them, or their context-free part when stripContext is set, to the translation. A
            // null languageId needs LanguageService, and the loop needs a resolved dictionary, or
            // it throws.
            Dictionary<string, string> result = new Dictionary<string, string>();

            if (languageId == null)
                languageId = LanguageService.CurrentLanguage;

            LazyLoadedLanguageDictionary dict = null;
            if (Dictionary != null)
            {
                if ((languageId == null || !Dictionary.TryGetValue(languageId, out dict)) && DefaultLanguageId != null)
                    Dictionary.TryGetValue(DefaultLanguageId, out dict);
            }

            foreach (string key in dict.GetKeys())
            {
                string keyContext = null;
                string keyNoContext = StripContext(key, out keyContext);
                if (keyContext != null && keyContext.Equals(context))
                {
                    result.Add(stripContext ? keyNoContext : key, dict[key]);
                }
            }

            return result;
        }

        /// <summary>
        /// Prevents localization of the given string when it appears in Localize().
        /// Intended to be used on constants automatically.
        /// </summary>
        public void DontLocalizeStringRef(string str)
        {
            // GetValue adds the string object only if it is absent. Repeated calls for the same
            // instance change nothing.
            NoAutoLocalizeStrings.GetValue(str, _ => true);
        }

        protected virtual void OnNewExtractEntry(NewExtractEntryEventArgs e)
        {
            // Virtual, so a subclass can change how extract entries are announced. The base
            // version raises the shared static event.
            NewExtractEntry?.Invoke(this, e);
        }

        /// <summary>
        /// Applies the Culture and UICulture settings to the current thread only. A setting that
        /// names no known culture makes GetCultureInfo throw, which aborts Init.
        /// </summary>
        private void LoadCulture()
        {
            logger.Value.Debug("Loading culture from configuration settings");
            if (AppSettingsProvider.Get("Culture") != null)
            {
                string culture = AppSettingsProvider.Get("Culture");
                logger.Value.DebugFormat("Found Culture: {0}", culture);
                Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(culture);
            }
            else
            {
                logger.Value.DebugFormat("Did not find Culture. Using default: {0}", Thread.CurrentThread.CurrentCulture.DisplayName);
            }

            //UICulture
            if (AppSettingsProvider.Get("UICulture") != null)
            {
                string culture = AppSettingsProvider.Get("UICulture");
                logger.Value.DebugFormat("Found UICulture: {0}", culture);
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(culture);
            }
            else
            {
                logger.Value.DebugFormat("Did not find UICulture. Using default: {0}", Thread.CurrentThread.CurrentUICulture.DisplayName);
            }
        }

        /// <summary>
        /// Every subfolder with a dict-details.xml becomes a language, and subfolders without one
        /// are skipped. The default language is chosen only after all subfolders are registered.
        /// </summary>
        private void LazyLoadAllDictionaries()
        {
            foreach (string dir in Directory.GetDirectories(RootPath))
            {
                LazyLoadDictionary(Path.GetFileName(dir), requireDetailsFile: true);
            }
            DefaultLanguageId = InitDefaultLanguage();
        }

        /// <param name="languageRelDir">Set to "" if language files are in the root path</param>
        private string LazyLoadDictionary(string languageRelDir, bool requireDetailsFile)
        {
            // A second folder with the same language code replaces the first one's dictionary in
            // the table.
            string languageId = LoadDictionaryDetails(Path.Combine(RootPath, languageRelDir), requireDetailsFile);
            if (languageId != null)
                Dictionary[languageId] = new LazyLoadedLanguageDictionary(this, languageRelDir);

            return languageId;
        }

        /// <summary>
        /// With the root-folder layout, the root's details file supplies the default id, or
        /// "UNKNOWN" when only dict.txt exists. If the root carries the same code as a subfolder,
        /// it replaces that subfolder's entry. Otherwise the configured id is used, or null if no
        /// dictionary carries it.
        /// </summary>
        private string InitDefaultLanguage()
        {
            if (DefaultLanguageInRootFolder)
            {
                return LazyLoadDictionary("", requireDetailsFile: false);
            }
            else
            {
                //GetConfiguredDefaultLanguage throws if no configured language found (by design)
                string defaultLanguageId = GetConfiguredDefaultLanguage();
                // A null default makes lookups in unknown or unset languages return the text
                // untranslated.
                if (!Dictionary.ContainsKey(defaultLanguageId))
                {
                    logger.Value.Warn("The default language was specified as " + defaultLanguageId + ", but no matching dictionary was found.");
                    defaultLanguageId = null;
                }
                return defaultLanguageId;
            }
        }

        private string GetConfiguredDefaultLanguage()
        {
            //Use fallback to app settings, used by deploy routines
            string result = DefaultLanguageId ?? AppSettingsProvider.Get("LocalizeDefaultLanguageId");
            if (result == null)
                throw new ApplicationException("No default language specified for localization. The default language must be set in code or using the config-setting LocalizeDefaultLanguageId.");
            return result;
        }
    
        /// <summary>
        /// Localizes through the default localizer, for files that import this class with using static.
        /// </summary>
        public static string _(string text, params object[] args) => Default.Localize(text, args);
    }
}
