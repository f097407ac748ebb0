/*
 * Builds two lazily filled tables that describe the application's database-backed settings. It
 * scans a configured list of assemblies by reflection for fields that relate to DBAppSetting<,>.
 * Each matching setting object, and a DBAppSettingsRuntimeInfo summary of it, is keyed by its
 * AppSettingKey. The summary merges metadata loaded through DBAppSettingsService, which wins when
 * present, over the metadata declared on the setting, and adds a display type name, a default
 * value as text and any fixed set of allowed values. The scan runs under a static lock on the
 * first read of either table, and its first metadata lookup loads the database table in turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PrivaVia.Collections.Dictionary;
using PrivaVia.DBAppSettings;
using PrivaVia.DBAppSettings.Utility;
using PrivaVia.Types;
using PrivaVia.Utility.Types;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.DBAppSettings
{
    /// <summary>
    /// Callers only read the public properties; no setup call is needed because each getter fills
    /// its own table on demand.
    /// </summary>
    public class DBAppSettingsInfo : IDBAppSettingsInfo
    {
        #region Globals

        private DBAppSettingsService _dbAppSettingsService = null;
        /// <summary>
        /// Created on first use and then reused by this instance for every database lookup.
        /// </summary>
        private DBAppSettingsService DBAppSettingsService
        {
            get
            {
                if (_dbAppSettingsService == null)
                    _dbAppSettingsService = new DBAppSettingsService();
                return _dbAppSettingsService;
            }
        }

        private Hashtable _dbAppSettingsRuntimeInfo = null;
        /// <summary>
        /// Filled by the same scan as DBAppSettings; a table assigned through the setter is
        /// returned as is and stops this getter from scanning.
        /// </summary>
        public Hashtable DBAppSettingsRuntimeInfo
        {
            get
            {
                if (_dbAppSettingsRuntimeInfo == null) this.FindDBAppSettingInfoFromAssembly();
                return _dbAppSettingsRuntimeInfo;
            }
            set { _dbAppSettingsRuntimeInfo = value; }
        }

        private Hashtable _dbAppSettings = null;
        public Hashtable DBAppSettings {
            get
            {
                // The scan rebuilds both tables only while the runtime-info table is null; if that
                // table is already present, this getter returns whatever _dbAppSettings holds,
                // including null.
                if (_dbAppSettings == null) this.FindDBAppSettingInfoFromAssembly();
                return _dbAppSettings;
            }
            set { _dbAppSettings = value; }
        }
        private Hashtable _dbAppSettingsDatabaseInfo = null;
        public Hashtable DBAppSettingsDatabaseInfo {
            get
            {
                // Loaded once from the service, on the first read by a caller or by the metadata
                // lookup; its keys are matched against AppSettingKey and its values are cast to
                // DBAppSettingsDatabaseInfo when read.
                if (_dbAppSettingsDatabaseInfo == null) this.FindDBAppSettingInfoFromDatabase();
                return _dbAppSettingsDatabaseInfo;
            }
            set { _dbAppSettingsDatabaseInfo = value; }
        }
        private readonly ILog Logger = LogManager.GetLogger(typeof(DBAppSettingsInfo));
        /// <summary>
        /// Static, so one lock serializes the scan across all instances, even though each instance
        /// keeps its own tables.
        /// </summary>
        private static object DBAppSettingsLocker = new object();
        #endregion

        #region Private Methods
        private void FindDBAppSettingInfoFromDatabase()
        {
            DBAppSettingsDatabaseInfo = this.DBAppSettingsService.GetDBAppSettingsDatabaseInfo();
        }
        /// <summary>
        /// Writes all four outputs on every call, so values from an earlier setting never carry
        /// over; on a miss it yields a null description and empty lists, which the merge in the
        /// scan treats as no database override.
        /// </summary>
        private void FindMetadataFromDatabaseIfAny(string name, ref string description, ref List<int> databasePrivileges, ref List<string> databaseFlags, ref List<string> databaseGroups)
        {
            if (this.DBAppSettingsDatabaseInfo.ContainsKey(name))
            {
                description = ((DBAppSettingsDatabaseInfo)this.DBAppSettingsDatabaseInfo[name]).Description;
                databasePrivileges = ((DBAppSettingsDatabaseInfo)this.DBAppSettingsDatabaseInfo[name]).Privileges;
                databaseFlags = ((DBAppSettingsDatabaseInfo)this.DBAppSettingsDatabaseInfo[name]).Flags;
                databaseGroups = ((DBAppSettingsDatabaseInfo)this.DBAppSettingsDatabaseInfo[name]).Groups;
            }
            else
            {
                description = null;
                databasePrivileges = new List<int>();
                databaseFlags = new List<string>();
                databaseGroups = new List<string>();
            }
        }
        private void FindDBAppSettingInfoFromAssembly()
        {
            lock (DBAppSettingsLocker)
            {
                // Checked again inside the lock so that threads which waited while another thread
                // finished the scan reuse its result instead of scanning again.
                if (_dbAppSettingsRuntimeInfo == null)
                {
                    Logger.DebugFormat("Finding DBAppSetting types by parsing assembly");
                    // Results are built in locals and assigned only after the whole scan, so a
                    // table published here is already complete; an exception partway through
                    // leaves both tables null for a later retry.
                    Hashtable dbAppSettingsRuntimeInfo = new Hashtable();
                    Hashtable dbAppSettings = new Hashtable();

                    Assembly dbAppSettingAssembly = Assembly.Load("PrivaVia.DBAppSettings");
                    if (dbAppSettingAssembly == null)
                    {
                        Logger.ErrorFormat("Could not load PrivaVia.DBAppSettings assembly");
                        // Nothing is stored on this path, so both tables stay null and the next
                        // read attempts the scan again.
                        return;
                    }

                    // The assemblies to scan come from this setting; one that fails to load is
                    // logged and skipped rather than ending the scan.
                    var assemblies = (string[])DBAppSettingsDBAppSettings.Assemblies;
                    foreach (var assemblyName in assemblies)
                    {
                        Assembly assembly = this.LoadAssemblyWithErrorHandling(assemblyName, dbAppSettingAssembly);
                        if (assembly == null)
                        {
                            Logger.DebugFormat("Could not load assembly: {0}", assemblyName);
                            continue;
                        }

                        // Declared once per assembly and overwritten for each setting below, so no
                        // value leaks from one setting into the next.
                        string description = null;
                        List<DBAppSettingGroupEnum> groups = null;
                        List<DBAppSettingFlagEnum> flags = null;
                        string databaseDescription = null;
                        List<int> databasePrivileges = new List<int>();
                        List<string> databaseFlags = new List<string>();
                        List<string> databaseGroups = new List<string>();

                        foreach (var type in assembly.GetTypes())
                        {
                            if (type == null) continue;

                            foreach (var field in type.GetFields())
                            {
                                if (field == null || field.FieldType == null) continue;
                                // Only fields whose type TypeUtility.IsAssignableToGenericType
                                // relates to the open DBAppSetting<,> type become entries; all
                                // other fields are ignored.
                                if (TypeUtility.IsAssignableToGenericType(field.FieldType, typeof(DBAppSetting<,>)))
                                {
                                    // The field value is converted to the type with the same full
                                    // name inside the PrivaVia.DBAppSettings assembly, so the
                                    // members read below through dynamic bind against that type.
                                    dynamic dbAppSetting = Convert.ChangeType(field.GetValue(null), dbAppSettingAssembly.GetType(field.FieldType.FullName));
                                    // A null setting value is logged and left out of both tables.
                                    if (dbAppSetting == null)
                                    {
                                        Logger.Debug("Could not get value of DbAppSetting '" + field.FieldType.FullName + "'");
                                        continue;
                                    }

                                    DBAppSettingsRuntimeInfo dbAppSettingRuntimeInfo = new DBAppSettingsRuntimeInfo();

                                    // If the field type has no generic arguments of its own, this
                                    // block is skipped, and the entry is still added below with
                                    // runtime info left at its defaults.
                                    if (field.FieldType.GenericTypeArguments != null &&
                                        field.FieldType.GenericTypeArguments.Count() > 0)
                                    {
                                        // The last type argument is taken as the setting's value
                                        // type; for a field typed X<A, B> it is B.
                                        Type dbAppSettingType = field.FieldType.GenericTypeArguments[field.FieldType.GenericTypeArguments.Count() - 1];

                                        dbAppSettingRuntimeInfo.IsCustomType = dbAppSettingType.GetInterfaces().Contains(typeof(ICustomDBAppSettingValueType));
                                        dbAppSettingRuntimeInfo.TypeName = TypeParsingUtility.FromTypeToHumanReadableForm(dbAppSettingType, false, true);
                                        dbAppSettingRuntimeInfo.TypeAssemblyQualifiedName = dbAppSettingType.AssemblyQualifiedName;
                                        // Must run after IsCustomType is set, because custom types
                                        // get a placeholder instead of their real default.
                                        dbAppSettingRuntimeInfo.DefaultValue = this.GetDefaultValue(dbAppSetting, dbAppSettingType, dbAppSettingRuntimeInfo.IsCustomType);

                                        FindMetadataFromDatabaseIfAny(dbAppSetting.AppSettingKey, ref databaseDescription, ref databasePrivileges, ref databaseFlags, ref databaseGroups);
                                        description = dbAppSetting.Description;
                                        groups = dbAppSetting.Groups;
                                        flags = dbAppSetting.Flags;

                                        // Database metadata overrides code metadata item by item:
                                        // a blank database description falls back to the code
                                        // description, and an empty database list counts as
                                        // absent. For example, no database flags and code flags
                                        // {Empty} give an empty list, since Empty is filtered out
                                        // of the code flags.
                                        dbAppSettingRuntimeInfo.Description = !string.IsNullOrWhiteSpace(databaseDescription) ? databaseDescription : description;
                                        dbAppSettingRuntimeInfo.Privileges = (databasePrivileges.Count > 0 ? databasePrivileges : null) ?? dbAppSetting.Privileges;
                                        dbAppSettingRuntimeInfo.Groups = (databaseGroups.Count > 0 ? databaseGroups : null) ?? (groups != null ? groups.Select(g => g.ToString()).ToList() : null);
                                        dbAppSettingRuntimeInfo.Flags = (databaseFlags.Count > 0 ? databaseFlags : null) ?? (flags != null ? flags.Where(g => g != DBAppSettingFlagEnum.Empty).Select(g => g.ToString()).ToList() : null);
                                        dbAppSettingRuntimeInfo.HideFromUnderprivilegedUsers = dbAppSetting.HideFromUnderprivilegedUsers;
                                        dbAppSettingRuntimeInfo.PossibleValues = new List<string>();

                                        // Covers a value type with a single enum type argument,
                                        // such as a list or nullable of an enum, whose enum names
                                        // become the choices; MultiValueType is true only for a
                                        // [Flags] enum whose setting does not set
                                        // BlockMultiValueTypeInClient.
                                        if (dbAppSettingType.IsGenericType && dbAppSettingType.GenericTypeArguments.Length == 1)
                                        {
                                            Type genericDbAppSettingType = dbAppSettingType.GenericTypeArguments[0];
                                            if (genericDbAppSettingType.IsEnum)
                                            {
                                                dbAppSettingRuntimeInfo.PossibleValues = Enum.GetNames(genericDbAppSettingType).ToList();
                                                dbAppSettingRuntimeInfo.MultiValueType = (!dbAppSetting.BlockMultiValueTypeInClient && genericDbAppSettingType.GetCustomAttribute<FlagsAttribute>() != null);
                                            }
                                        }
                                        // A generic type is never itself an enum or
                                        // System.Boolean, so this chain cannot overwrite the
                                        // choices set just above.
                                        if (dbAppSettingType.IsEnum)
                                        {
                                            dbAppSettingRuntimeInfo.PossibleValues = Enum.GetNames(dbAppSettingType).ToList();
                                            dbAppSettingRuntimeInfo.MultiValueType = (!dbAppSetting.BlockMultiValueTypeInClient && dbAppSettingType.GetCustomAttribute<FlagsAttribute>() != null);
                                        }
                                        else if (dbAppSettingType.FullName == "System.Boolean")
                                        {
                                            // bool.ToString() gives the choices "True" and
                                            // "False".
                                            dbAppSettingRuntimeInfo.PossibleValues = new List<string>()
                                            {
                                                true.ToString(),
                                                false.ToString()
                                            };
                                            dbAppSettingRuntimeInfo.MultiValueType = false;
                                        }
                                    }

                                    // Hashtable.Add throws ArgumentException on a repeated key, so
                                    // an AppSettingKey shared by two fields ends the scan and
                                    // neither table is published.
                                    dbAppSettingsRuntimeInfo.Add(dbAppSetting.AppSettingKey, dbAppSettingRuntimeInfo);
                                    dbAppSettings.Add(dbAppSetting.AppSettingKey, dbAppSetting);
                                }
                            }
                        }
                    }
                    Logger.DebugFormat("Finished parsing assembly");
                    this.DBAppSettingsRuntimeInfo = dbAppSettingsRuntimeInfo;
                    this.DBAppSettings = dbAppSettings;
                }
            }
        }

        /// <summary>
        /// Logs a warning and returns null when the assembly is missing, fails to load, has an
        /// invalid image or has a bad name; any other exception reaches the scan. The name
        /// PrivaVia.DBAppSettings, compared case-insensitively, reuses the assembly the scan
        /// already loaded.
        /// </summary>
        private Assembly LoadAssemblyWithErrorHandling(string assemblyName, Assembly dbAppSettingAssembly)
        {
            Assembly assembly = null;
            try
            {
                assembly = assemblyName.ToLower() == "privavia.dbappsettings" ? dbAppSettingAssembly : Assembly.Load(assemblyName);
            }
            catch (Exception e) when (e is System.IO.FileNotFoundException || e is System.IO.FileLoadException || e is BadImageFormatException || e is ArgumentException)
            {
                Logger.Warn($"Got an error when attempting to load assembly with name: '{assemblyName}', error message: '{e.Message}'.", e);
            }
            return assembly;
        }
        /// <summary>
        /// A null default yields the literal text "NULL" for display, whereas
        /// FromAppSettingDefaultToString returns null.
        /// </summary>
        private string GetDefaultValue(dynamic dbAppSetting, Type t, bool isCustomType)
        {
            if (dbAppSetting.DefaultValue == null)
                return "NULL";

            // Make sure we don't expose the default value for custom types to the client since that could include sensitive data such as passwords.

            return isCustomType ? DBAppSettingsUtility.CustomTypeString : FromAppSettingDefaultToString(dbAppSetting, t);
        }

        /// <summary>
        /// Checks run from most to least specific: dictionary types are caught before the generic
        /// enumerable branch, and every collection before the final ToString, which for a
        /// collection would only print its type name.
        /// </summary>
        public static string FromAppSettingDefaultToString(dynamic dbAppSetting, Type t)
        {
            if (dbAppSetting.DefaultValue == null)
                return null;

            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                MethodInfo method = typeof(PrivaVia.Utility.Types.TypeParsingUtility).GetMethod("DefaultDictionaryToString", BindingFlags.Static | BindingFlags.Public);
                method = method.MakeGenericMethod(t.GetGenericArguments());
                return (string) method.Invoke(null, new object[] {dbAppSetting.DefaultValue});
            }

            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(OrdinalIgnoreCaseStringDictionary<>))
            {
                MethodInfo method = typeof(PrivaVia.Utility.Types.TypeParsingUtility).GetMethod("DefaultDictionaryToString", BindingFlags.Static | BindingFlags.Public);
                // The dictionary's single type argument is passed as the second generic argument,
                // with string supplied as the first.
                method = method.MakeGenericMethod(typeof(string), t.GetGenericArguments()[0]);
                return (string)method.Invoke(null, new object[] { dbAppSetting.DefaultValue });
            }

            if (t.IsArray)
            {
                // Elements are joined with a comma and a space, so a default of {"a", "b"} gives
                // "a, b".
                return String.Join(", ", dbAppSetting.DefaultValue);
            }

            if (TypeParsingUtility.IsEnumerable(t))
            {
                MethodInfo method = typeof(TypeParsingHelper).GetMethod("DefaultEnumerableToString", BindingFlags.Static | BindingFlags.Public);
                // All of t's generic arguments are passed, and MakeGenericMethod throws
                // ArgumentException if their count differs from the helper's type parameters.
                method = method.MakeGenericMethod(t.GetGenericArguments());
                return (string) method.Invoke(null, new object[] {dbAppSetting.DefaultValue});
            }

            // Fallback for scalar values and any type not matched above.
            return dbAppSetting.DefaultValue.ToString();
        }
        #endregion
    }
}
