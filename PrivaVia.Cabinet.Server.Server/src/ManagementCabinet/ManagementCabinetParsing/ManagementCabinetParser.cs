/*
 * Loads management cabinet definitions from .config XML files under a configured directory and its
 * subdirectories, and serves the cabinets together with the filter sets, classification sets and
 * conditions that the files define. Parse reads every file into fresh collections, keeps licensed
 * cabinets in LocalCache by key, and publishes the merged lists to static fields that every
 * instance shares. Watcher events set those static lists to null and set FilesChanged. Each lookup
 * first calls CheckCache, which lets the base class decide whether to parse again; the instance
 * fields carry the lists across such a parse so CheckCache can copy the result back.
 */
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.ErrorHandling;
using log4net;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.Product.F2.Common.ManagementCabinet.DTOs;

namespace PrivaVia.Cabinet.Server.Server.ManagementCabinet.ManagementCabinetParsing
{
    public class ManagementCabinetParser : FileWatchParser<string, CabinetCollectionDefinition>
    {
        #region Fields
        static ILog Logger = LogManager.GetLogger(typeof(ManagementCabinetParser));

        /// <summary>
        /// Per-instance copies of the static lists. They are primed from the statics before any
        /// call that can parse, and Parse replaces them.
        /// </summary>
        private List<FiltersDef> localAvailableFilters = new List<FiltersDef>();
        private List<ClassificationsDef> localAvailableClassifications = new List<ClassificationsDef>();
        private List<ConditionDefinition> localAvailableConditions = new List<ConditionDefinition>();


        /// <summary>
        /// Shared by all instances; OnCabinetsChanged sets them to null until the next parse
        /// refills them.
        /// </summary>
        private static List<FiltersDef> availableFilters = new List<FiltersDef>();
        private static List<ClassificationsDef> availableClassifications = new List<ClassificationsDef>();
        private static List<ConditionDefinition> availableConditions = new List<ConditionDefinition>();

        //Locks
        private static object CabinetSerializerLock = new object();

        #endregion

        #region Constructor
        /// <summary>
        /// All four watcher events go to one static handler. SchemaPath is combined with
        /// DirectoryPath as it stands after SetAppSettingsKeyAndDefaultValueDir. With no
        /// ManagementCabinetSchemaDir setting it equals DirectoryPath, and a rooted setting
        /// replaces DirectoryPath entirely.
        /// </summary>
        public ManagementCabinetParser()
        {
            Watcher.Changed += OnCabinetsChanged;
            Watcher.Created += OnCabinetsChanged;
            Watcher.Deleted += OnCabinetsChanged;
            Watcher.Renamed += OnCabinetsChanged;
            // Parse enumerates files with AllDirectories, so changes in subdirectories also need
            // to trigger a reparse.
            Watcher.IncludeSubdirectories = true;
            FileExtension = ".config";
            SetAppSettingsKeyAndDefaultValueDir("ManagementCabinetDir", "/ManagementCabinets");
            var schemaPath = ConfigurationManager.AppSettings["ManagementCabinetSchemaDir"];
            SchemaPath = Path.Combine(DirectoryPath, schemaPath ?? "");
        }
        #endregion

        #region Public api
        /// <summary>
        /// Returns the shared static list itself, not a copy, so changes a caller makes are seen by
        /// every instance.
        /// </summary>
        public List<ClassificationsDef> GetClassifications()
        {
            CheckCache();
            return availableClassifications;
        }

        /// <summary>
        /// Returns null when no set has the key; when several files repeat a key, the first set in
        /// parse order wins.
        /// </summary>
        public ClassificationsDef GetClassificationsFromKey(string key)
        {
            return (ClassificationsDef)GetKey(() => availableClassifications, key);
        }

        /// <summary>
        /// Returns the first set marked IsDefault, in file order and then element order, or null if
        /// no set is marked.
        /// </summary>
        public ClassificationsDef GetDefaultClassifications()
        {
            return (ClassificationsDef)GetDefault(() => availableClassifications);
        }

        public List<FiltersDef> GetFilters()
        {
            CheckCache();
            return availableFilters;
        }

        public FiltersDef GetFiltersFromKey(string key)
        {
            return (FiltersDef)GetKey(() => availableFilters, key);
        }

        public FiltersDef GetDefaultFilters()
        {
            return (FiltersDef)GetDefault(() => availableFilters);
        }

        public List<ConditionDefinition> GetConditions()
        {
            CheckCache();
            return availableConditions;
        }

        public ConditionDefinition GetConditionFromKey(string key)
        {
            return (ConditionDefinition)GetKey(() => availableConditions, key);
        }
        #endregion

        // The list is read after CheckCache, which may parse again and replace it.
        private IHaveIsDefault GetDefault(System.Func<IEnumerable<IHaveIsDefault>> defs)
        {
            CheckCache();
            return defs().FirstOrDefault(d => d.IsDefault);
        }

        private IHaveKey GetKey(System.Func<IEnumerable<IHaveKey>> keys, string key)
        {
            CheckCache();
            // Keys are compared with ordinal, case-sensitive string equality; a null key matches
            // sets that have no Key attribute.
            return keys().FirstOrDefault(k => k.Key == key);
        }

        /// <summary>
        /// The locals are primed from the statics first, so if ParseIfNotCached returns false
        /// nothing changes. When it returns true, the lists that the parse built are copied back to
        /// the statics. Parse also assigns the statics itself, so this copy repeats the same
        /// references.
        /// </summary>
        private void CheckCache()
        {
            localAvailableClassifications = availableClassifications;
            localAvailableConditions = availableConditions;
            localAvailableFilters = availableFilters;
            if (ParseIfNotCached())
            {
                availableClassifications = localAvailableClassifications;
                availableConditions = localAvailableConditions;
                availableFilters = localAvailableFilters;
            }
        }

        /// <summary>
        /// Primes the locals from the statics, as CheckCache does, before handing the call to the
        /// base class.
        /// </summary>
        public override CollectionResult<CabinetCollectionDefinition> GetCollection()
        {
            localAvailableClassifications = availableClassifications;
            localAvailableConditions = availableConditions;
            localAvailableFilters = availableFilters;
            return base.GetCollection();
        }
        public override CabinetCollectionDefinition GetElement(string key, bool throwOnMissingElements = true)
        {            
            localAvailableClassifications = availableClassifications;
            localAvailableConditions = availableConditions;
            localAvailableFilters = availableFilters;
            return base.GetElement(key, throwOnMissingElements);
        }

        #region Events
        /// <summary>
        /// Static, so one watcher event clears the sets for every parser instance. A change of any
        /// file, not only a cabinet file, marks the files as changed, so the cleared sets are parsed
        /// again.
        /// </summary>
        public static void OnCabinetsChanged(object sender, FileSystemEventArgs e)
        {
            availableClassifications = null;
            availableConditions = null;
            availableFilters = null;
            FilesChanged = true;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Every result is built in local collections and assigned only at the end. An exception
        /// other than the three caught types therefore leaves LocalCache and the published lists as
        /// they were.
        /// </summary>
        protected override void Parse()
        {
            Dictionary<string, CabinetCollectionDefinition> existingCabinets = new Dictionary<string, CabinetCollectionDefinition>();

            var filters = new List<FiltersDef>();
            var classifications = new List<ClassificationsDef>();
            var conditions = new List<ConditionDefinition>();

            Logger.DebugFormat("Parse management cabinets - scanning directory '{0}'.", DirectoryPath);
            // A missing directory yields an empty cabinet cache and empty lists.
            if (Directory.Exists(DirectoryPath))
            {
                // One reader settings object, made from cabinet.xsd under SchemaPath, is reused
                // for every file.
                var settings = CreateXmlReaderSettings("cabinet.xsd", SchemaPath, "Management cabinets");
                foreach (var filename in Directory.EnumerateFiles(DirectoryPath, ExtensionWildCard, SearchOption.AllDirectories))
                {
                    Logger.DebugFormat("Parse management cabinet '{0}'.", filename);
                    try
                    {
                        var def = ParseManagementCabinetFile(filename, settings);
                        // Sets from every file are appended in enumeration order, duplicates
                        // included, so GetKey and GetDefault return the earliest match. Filters,
                        // classifications and conditions are kept even when the license checks
                        // below reject the file's cabinets.
                        foreach (var filt in def.Filters)
                        {
                            filters.Add(filt);
                        }
                        foreach (var cls in def.Classifications)
                        {
                            classifications.Add(cls);
                        }
                        // Conditions is a wrapped list, left null when the file has no Conditions element.
                        foreach (var cond in def.Conditions ?? new List<ConditionDefinition>())
                        {
                            conditions.Add(cond);
                        }

                        if (def != null)
                            if (def.CabinetCollection != null)
                                foreach (var cabinet in def.CabinetCollection)
                                {
                                    // The first cabinet with a given key wins, and later ones are
                                    // only logged. A demo cabinet needs the demo license and any
                                    // other cabinet needs the full one; for example, a non-demo
                                    // cabinet is skipped when only ManagementCabinetsDemoLicensed
                                    // is true. A new LicenseService is created for each check.
                                    if (existingCabinets.ContainsKey(cabinet.Key))
                                        Logger.Warn(string.Format("A cabinet with the key '{0}' is already added", cabinet.Key));
                                    else if (cabinet.DemoCabinet && !new LicenseService().LicenseInformation.ManagementCabinetsDemoLicensed)
                                        Logger.Warn(string.Format("Demo management cabinet {0} not added as management cabinets demo is not licensed", cabinet.Title));
                                    else if (!cabinet.DemoCabinet && !new LicenseService().LicenseInformation.ManagementCabinetsLicensed)
                                        Logger.Warn(string.Format("Management cabinet {0} not added as management cabinets is not licensed", cabinet.Title));
                                    else
                                        existingCabinets.Add(cabinet.Key, cabinet);
                                }

                    }
                    catch (ParserException ex)
                    {
                        // A file that fails with one of these three exceptions is logged and
                        // skipped. When deserializing is what throws, nothing from that file has
                        // been added yet.
                        Logger.Warn(ex.Message, ex);
                    }
                    catch (ValidationException ex)
                    {
                        Logger.Warn(ex);
                    }
                    catch (MissingResourceException ex)
                    {
                        Logger.Warn(ex.Message, ex);
                    }
                }
            }
            // Publishes the new cabinets to LocalCache and the merged lists to both the instance
            // fields and the static fields.
            LocalCache = existingCabinets;
            localAvailableClassifications = classifications;
            localAvailableConditions = conditions;
            localAvailableFilters = filters;
            availableClassifications = localAvailableClassifications;
            availableConditions = localAvailableConditions;
            availableFilters = localAvailableFilters;
        }

        /// <summary>
        /// Passes the one shared serializer, the static CabinetSerializerLock and the shared reader
        /// settings to Deserialize.
        /// </summary>
        private ManagementCabinetDefinition ParseManagementCabinetFile(string filename, XmlReaderSettings settings)
        {
            ManagementCabinetDefinition mcd = this.Deserialize<ManagementCabinetDefinition>(filename, CabinetSerializer, CabinetSerializerLock, settings);
            return mcd;
        }

        private static XmlSerializer _cabinetSerializer;
        /// <summary>
        /// Built on first use and then kept, because .NET does not cache an XmlSerializer created
        /// with overrides, so each new one would generate and load fresh code.
        /// </summary>
        private static XmlSerializer CabinetSerializer
        {
            get
            {
                if(_cabinetSerializer == null)
                {
                    var xmlOverrides = new XmlAttributeOverrides();
                    var xmlAttributes = new XmlAttributes();

                    // FilterDef is abstract, so these overrides replace the Filter element name on
                    // FiltersDef.Filters with EQ, GT, LT and LIKE, each mapped to its own
                    // subclass.
                    var filters = new XmlAttributes();
                    filters.XmlElements.Add(new XmlElementAttribute("EQ", typeof(EQFilterDef)));
                    filters.XmlElements.Add(new XmlElementAttribute("GT", typeof(GTFilterDef)));
                    filters.XmlElements.Add(new XmlElementAttribute("LT", typeof(LTFilterDef)));
                    filters.XmlElements.Add(new XmlElementAttribute("LIKE", typeof(LIKEFilterDef)));
                    xmlOverrides.Add(typeof(FiltersDef), "Filters", filters);


                    // The same four names apply to the items of CabinetDefinition's wrapped
                    // Filters array.
                    var cabinetFilters = new XmlAttributes();
                    cabinetFilters.XmlArrayItems.Add(new XmlArrayItemAttribute("EQ", typeof(EQFilterDef)));
                    cabinetFilters.XmlArrayItems.Add(new XmlArrayItemAttribute("GT", typeof(GTFilterDef)));
                    cabinetFilters.XmlArrayItems.Add(new XmlArrayItemAttribute("LT", typeof(LTFilterDef)));
                    cabinetFilters.XmlArrayItems.Add(new XmlArrayItemAttribute("LIKE", typeof(LIKEFilterDef)));
                    xmlOverrides.Add(typeof(CabinetDefinition), "Filters", cabinetFilters);

                    _cabinetSerializer = new XmlSerializer(typeof(ManagementCabinetDefinition), xmlOverrides);

                }
                return _cabinetSerializer;
            }
        }
        #endregion
    }
}
