/*
 * Registers CSV resource files under a name and a process, then loads them on demand from the
 * resource directory, either as a list of typed objects or as a generic row structure, and caches
 * each result. InitializeFile must run first for a given name and process, because both load
 * methods read the registration stored under that key and throw when it is missing. Loads go
 * through one cache keyed by name, process and a suffix for the typed or generic form. A file
 * watcher on the resource directory clears the whole cache on any change and raises CacheCleared,
 * so the next load re-reads files under the registrations still held.
 */
using PrivaVia.Caching;
using PrivaVia.F2.SelfService.Common.DataTypes;
using PrivaVia.Utility;
using log4net;
using LumenWorks.Framework.IO.Csv;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PrivaVia.F2.SelfService.Common.Resources
{
    /// <summary>
    /// Implementation of IResourceRepository that will read the resources from resource directory.
    /// </summary>
    public class ResourceRepository : IResourceRepository
    {
        /// <summary>
        /// Shared by every instance; traces registrations and loads, and records conversion and
        /// file errors before they are rethrown.
        /// </summary>
        private static ILog Logger = LogManager.GetLogger(typeof(ResourceRepository));

        /// <summary>
        /// Settings captured by InitializeFile. Properties, PropertyTypes and PropertyDefaults are
        /// parallel arrays read by the same index. Location is joined to the resource directory.
        /// Format holds the file kind in its first entry and an optional delimiter in its second.
        /// </summary>
        private class ResourceRegistration
        {
            public string TypeName { get; set; }
            public string[] Properties { get; set; }
            public string[] PropertyTypes { get; set; }
            public object[] PropertyDefaults { get; set; }
            public string Location { get; set; }
            public string[] Format { get; set; }
        }

        /// <summary>
        /// Result shape of the generic load: Value holds the list of Row objects, RecordProperties
        /// holds the registered property names, RecordVariables is an empty array, and IsList is
        /// true.
        /// </summary>
        private class Variable
        {
            public string[] RecordProperties { get; set; }
            public string[] RecordVariables { get; set; }
            public object Value { get; set; }
            public bool IsList { get; set; }
        }

        private class Property
        {
            public Property()
            {
            }

            /// <summary>
            /// Wraps one cell value. DisplayValue is the value's ToString text, or null for a null
            /// value, and every property built here starts visible.
            /// </summary>
            public Property(string name, object value)
            {
                Value = value;
                DisplayName = name;
                DisplayValue = value == null ? null : value.ToString();
                Visible = true;
                HasValueWhenHidden = false;
            }

            public object Value { get; set; }
            public string DisplayName { get; set; }
            public object DisplayValue { get; set; }
            public bool Visible { get; set; }
            public bool HasValueWhenHidden { get; set; }
        }

        private class Row
        {
            public string RecordGuid { get; set; }
            public Dictionary<string, Property> Properties { get; set; }
            public Dictionary<string, Property> Variables { get; set; }

            public Row()
            {
                // Each row gets a fresh GUID string when created, so loading the same file twice
                // gives rows different RecordGuid values.
                RecordGuid = Guid.NewGuid().ToString();
                Properties = new Dictionary<string, Property>();
                Variables = new Dictionary<string, Property>();
            }
        }

        private class CacheEntry : ICloneable
        {
            public object Result { get; set; }

            public object Clone()
            {
                // Returns the same instance rather than a copy, so any cloning by the cache yields
                // this entry and the same Result object.
                return this;
            }
        }

        /// <summary>
        /// Keyed by CacheKey(name, processName). InitializeFile fills it and
        /// LoadAndSliceFile_Internal reads it; entries are kept when the cache is cleared.
        /// </summary>
        private Dictionary<string, ResourceRegistration> ResourceRegistrations { get; set; }
        /// <summary>
        /// Holds loaded results under the registration key plus '_cs' for the typed form or '_js'
        /// for the generic form.
        /// </summary>
        private ICache ResourceCache { get; set; }

        private FileSystemWatcher FileWatcher { get; set; }

        /// <summary>
        /// Mapped from the ResourceDir setting on each access rather than stored.
        /// </summary>
        private string ResourceDirectory
        {
            get
            {
                return FileUtils.MapPathToBaseDir(CommonAppSettings.ResourceDir, null);
            }
        }

        public event EventHandler CacheCleared;

        /// <summary>
        /// Sets up the registration map, the named memory cache and the directory watcher. Any
        /// failure is logged and rethrown, so the constructor fails instead of returning a partly
        /// built repository.
        /// </summary>
        public ResourceRepository()
        {
            try
            {
                ResourceRegistrations = new Dictionary<string, ResourceRegistration>();

                var f = new PrivaVia.Windows.Caching.MemoryCacheFactory();
                ResourceCache = f.GetCache("Resources");

                Logger.Debug("Start watching resource directory '" + ResourceDirectory + "' for changes.");
                // FileSystemWatcher throws for a directory that does not exist, which lands in the
                // catch below. Only the directory itself is watched, since IncludeSubdirectories
                // keeps its default of false.
                FileWatcher = new FileSystemWatcher(ResourceDirectory);
                // FileName covers creates, deletes and renames; LastWrite and LastAccess add
                // changes to an existing file's write and access times.
                FileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.LastAccess;

                // All four events share one handler, because a change of any kind clears the whole
                // cache.
                FileWatcher.Created += ResourceDirectoryContentChanged;
                FileWatcher.Changed += ResourceDirectoryContentChanged;
                FileWatcher.Renamed += ResourceDirectoryContentChanged;
                FileWatcher.Deleted += ResourceDirectoryContentChanged;

                FileWatcher.Filter = "*.*";
                // Enabled only after the handlers and filter are set, so no event is raised before
                // they are in place.
                FileWatcher.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Runs on the watcher's thread. It clears every cached result, not just the changed
        /// file's, then notifies subscribers through CacheCleared. Registrations are kept, so the
        /// next load re-reads the file from disk.
        /// </summary>
        private void ResourceDirectoryContentChanged(object sender, FileSystemEventArgs e)
        {
            Logger.Debug(string.Format("Resource directory content change ({0}, {1}). Clearing resource cache.", e.ChangeType, e.Name));
            ResourceCache.Clear();

            CacheCleared?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Joins name and process with a colon; for example, 'Cities' and 'Orders' give
        /// 'Cities:Orders'. The same key indexes the registrations and, with a suffix added, the
        /// cache.
        /// </summary>
        private string CacheKey(string name, string processName)
        {
            return name + ":" + processName;
        }

        /// <summary>
        /// Register a resource by the name provided. Resource can later be loaded by calling LoadAndSliceFile
        /// </summary>
        public void InitializeFile(string name, string processName, string typeName, string[] properties, string[] propertyTypes, object[] propertyDefaults, string location, string[] format)
        {
            Logger.Debug("Register resource '" + name + "'.");

            var registration = new ResourceRegistration()
            {
                TypeName = typeName,
                Properties = properties,
                PropertyTypes = propertyTypes,
                PropertyDefaults = propertyDefaults,
                Location = location,
                Format = format
            };

            // Registering the same name and process again replaces the earlier registration. A
            // result already cached under that key is not removed here and stays in the cache.
            ResourceRegistrations[CacheKey(name, processName)] = registration;
        }

        /// <summary>
        /// Load a resource previously registered with the InitializeFile function
        /// </summary>
        public List<T> LoadAndSliceFile<T>(string name, string processName) where T : new()
        {
            Logger.Debug("Lookup resource '" + name + "' in cache (for C#).");
            // The delegate passed to Get builds the entry from the file, and the result is cast to
            // List<T>. The key has no part for T, so every caller for one name and process must
            // use the same T or the cast fails.
            return (List<T>)ResourceCache.Get(CacheKey(name, processName) + "_cs", TimeSpan.FromDays(1), () => new CacheEntry() { Result = LoadAndSliceFile_Internal<T>(name, processName, false) }).Result;
        }

        public object LoadAndSliceFile(string name, string processName)
        {
            Logger.Debug("Lookup resource '" + name + "' in cache (for JavaScript).");
            // Works like the typed form, but under the '_js' key and with forJavaScript set to
            // true; the cached Result is a Variable whose Value is a list of Row. object is passed
            // as T only to meet the new() constraint, because the generic path never uses T.
            return ResourceCache.Get(CacheKey(name, processName) + "_js", TimeSpan.FromDays(1), () => new CacheEntry() { Result = LoadAndSliceFile_Internal<object>(name, processName, true) }).Result;
        }

        /// <summary>
        /// Does the actual load for both public methods. It finds the registration, checks the file
        /// and format, picks the delimiter, and hands off to the typed or generic CSV reader.
        /// Failures throw rather than return null.
        /// </summary>
        public object LoadAndSliceFile_Internal<T>(string name, string processName, bool forJavaScript) where T : new()
        {
            Logger.Debug("Loading resource '" + name + "'.");

            ResourceRegistration resourceRegistration;
            if (ResourceRegistrations.TryGetValue(CacheKey(name, processName), out resourceRegistration))
            {
                // Location is resolved against the resource directory; Path.Combine returns
                // Location unchanged when it is an absolute path.
                var filename = Path.Combine(ResourceDirectory, resourceRegistration.Location);
                Logger.Debug("Loading resource file '" + filename + "'.");

                if (!File.Exists(filename))
                    throw new ApplicationException("Resource file '" + filename + "' does not exist.");

                // Format needs at least one entry, because its first entry names the file kind.
                if (resourceRegistration.Format.Length == 0)
                    throw new ArgumentOutOfRangeException("No format specified for loading file '" + filename + "'.");

                // The comparison is exact and case-sensitive, so only 'CSV' is accepted; 'csv'
                // falls through to the NotImplementedException below.
                if (resourceRegistration.Format[0] == "CSV")
                {
                    // The delimiter is the first character of Format[1] when that entry exists and
                    // is non-empty, otherwise ';'. For example, {"CSV", ","} gives ',', both
                    // {"CSV"} and {"CSV", ""} give ';', and {"CSV", "|x"} gives '|'.
                    var delimiter = resourceRegistration.Format.Length >= 2 && resourceRegistration.Format[1].Length > 0 ? resourceRegistration.Format[1][0] : ';';

                    if (forJavaScript)
                        return LoadCsvFile(filename, delimiter, resourceRegistration.Properties, resourceRegistration.PropertyTypes, resourceRegistration.PropertyDefaults);
                    else
                        return LoadCsvFile<T>(filename, delimiter, resourceRegistration.Properties, resourceRegistration.PropertyTypes, resourceRegistration.PropertyDefaults);
                }
                else
                    throw new NotImplementedException("Invalid format '" + resourceRegistration.Format[0] + "' specified for loading file '" + filename + "'.");
            }
            else
                throw new ApplicationException("Resource registration for '" + name + "' does not exist.");
        }

        /// <summary>
        /// Generic reader: turns each record into a Row whose Properties are keyed by header name,
        /// converts cells by the registered type strings, and fills in defaults.
        /// </summary>
        private object LoadCsvFile(string filename, char delimiter, string[] properties, string[] propertyTypes, object[] propertyDefaults)
        {
            try
            {
                // FileShare.ReadWrite lets the file be opened while another process still has it
                // open for writing.
                using (var fileReader = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var sr = new StreamReader(fileReader, true))
                    {
                        // The true argument makes the first record the header row, so headers come
                        // from it and ReadNextRecord returns only data records.
                        using (var csv = new LumenWorks.Framework.IO.Csv.CsvReader(sr, true, delimiter))
                        {
                            var columnCount = csv.FieldCount;
                            var headers = csv.GetFieldHeaders();

                            // Build a lookup from column index => property index
                            var columnIndexToPropertyIndex = new int?[headers.Length];
                            // Maps each column to the index of the registered property with
                            // exactly the same name; unmatched columns stay null and are skipped.
                            // If a name appears twice in properties, the later index wins. For
                            // properties {Name, Pop, Country} and headers {Pop, Name, Extra}, the
                            // map is {1, 0, null}.
                            for (var columnIndex = 0; columnIndex < headers.Length; columnIndex++)
                            {
                                for (var i = 0; i < properties.Length; i++)
                                {
                                    if (properties[i] == headers[columnIndex])
                                    {
                                        columnIndexToPropertyIndex[columnIndex] = i;
                                    }
                                }
                            }

                            // Build a list of properties (name+default) that were not assigned by the CSV-headers
                            var unassignedPropertyDefaults = new Dictionary<string, object>();
                            // Registered properties with no column get their default on every row;
                            // in the example above, that is Country with propertyDefaults[2].
                            for (var i = 0; i < properties.Length; i++)
                            {
                                if (!headers.Contains(properties[i]))
                                    unassignedPropertyDefaults[properties[i]] = propertyDefaults[i];
                            }

                            var result = new List<Row>();
                            // Each data record becomes one Row, so a file with only a header row
                            // yields an empty list.
                            while (csv.ReadNextRecord())
                            {
                                var row = new Row();
                                for (var i = 0; i < columnCount; i++)
                                {
                                    if (columnIndexToPropertyIndex[i].HasValue)
                                    {
                                        var propertyIndex = columnIndexToPropertyIndex[i].Value;
                                        // The column's registered type string picks the
                                        // conversion. propertyTypes and propertyDefaults are
                                        // indexed like properties, so they must be at least as
                                        // long.
                                        var value = ConvertStringToJSON(csv[i], propertyTypes[propertyIndex], csv.CurrentRecordIndex, headers[i]);
                                        // An empty int, decimal, double or date cell converts to
                                        // null and takes the default. Bool cells never do, because
                                        // an empty bool converts to false.
                                        value = value ?? propertyDefaults[propertyIndex];
                                        row.Properties[headers[i]] = new Property(headers[i], value);
                                    }
                                }

                                // Defaults for properties absent from the headers are added after
                                // the columns, so each row has a key for every registered property
                                // name.
                                foreach (var item in unassignedPropertyDefaults)
                                    row.Properties[item.Key] = new Property(item.Key, item.Value);

                                result.Add(row);
                            }

                            return new Variable
                            {
                                RecordProperties = properties,
                                RecordVariables = new string[] { },
                                Value = result,
                                IsList = true
                            };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a conversion error, is logged with the original exception
                // and rethrown as an ApplicationException that names the file and carries only the
                // original message.
                Logger.Error("Failed to load CSV data file from '" + filename + "'", ex);
                throw new ApplicationException("Failed to load CSV data file from '" + filename + "': " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the same column-to-property map and default list that the generic reader builds
        /// inline, returned as out values for the typed reader.
        /// </summary>
        private static void CalculateMeta(string[] properties, object[] propertyDefaults, string[] headers, out int?[] columnIndexToPropertyIndex, out Dictionary<string, object> unassignedPropertyDefaults)
        {
            // Build a lookup from column index => property index
            columnIndexToPropertyIndex = new int?[headers.Length];
            for (var columnIndex = 0; columnIndex < headers.Length; columnIndex++)
            {
                for (var i = 0; i < properties.Length; i++)
                {
                    if (properties[i] == headers[columnIndex])
                    {
                        columnIndexToPropertyIndex[columnIndex] = i;
                    }
                }
            }

            // Build a list of properties (name+default) that were not assigned by the CSV-headers
            unassignedPropertyDefaults = new Dictionary<string, object>();
            for (var i = 0; i < properties.Length; i++)
            {
                if (!headers.Contains(properties[i]))
                    unassignedPropertyDefaults[properties[i]] = propertyDefaults[i];
            }
        }

        /// <summary>
        /// Converts a trimmed cell according to a case-insensitive type name: bool, int, decimal,
        /// double or date. Any other type name returns the trimmed text itself. Unparsable values
        /// throw an ApplicationException naming the value, column and row.
        /// </summary>
        private object ConvertStringToJSON(string s, string type, long rowIndex, string columnName)
        {
            s = s.Trim();
            type = type.ToLower();

            // Accepts '', '0' and 'false' as false, and '1' and 'true' as true, in any letter
            // case; for example, ' TRUE ' trims and lowers to 'true'. Anything else throws.
            if (type == "bool")
            {
                var text = s.ToLower();
                if (text == "" || text == "0" || text == "false")
                    return false;
                if (text == "1" || text == "true")
                    return true;
                throw new ApplicationException(string.Format("Unknown boolean value '{0}' for '{1}' in row {2}.", s, columnName, rowIndex));
            }
            else if (type == "int")
            {
                // An empty int cell gives null so the caller can substitute the default. Values
                // parse to long, so an 'int' cell is boxed as a long; for example, ' 42 ' gives
                // 42L.
                if (string.IsNullOrEmpty(s))
                    return null;
                long val;
                if (long.TryParse(s, out val))
                    return val;
                throw new ApplicationException(string.Format("Unknown integer value '{0}' for '{1}' in row {2}.", s, columnName, rowIndex));
            }
            else if (type == "decimal")
            {
                if (string.IsNullOrEmpty(s))
                    return null;
                decimal val;
                // decimal.TryParse here and double.TryParse below use the current culture, so the
                // accepted decimal separator follows the server's culture.
                if (decimal.TryParse(s, out val))
                    return val;
                throw new ApplicationException(string.Format("Unknown decimal value '{0}' for '{1}' in row {2}.", s, columnName, rowIndex));
            }
            else if (type == "double")
            {
                if (string.IsNullOrEmpty(s))
                    return null;
                double val;
                if (double.TryParse(s, out val))
                    return val;
                throw new ApplicationException(string.Format("Unknown double value '{0}' for '{1}' in row {2}.", s, columnName, rowIndex));
            }

            else if (type == "date")
            {
                if (string.IsNullOrEmpty(s))
                    return null;
                DateTime val;
                // Dates parse with the invariant culture and allow extra white space anywhere; a
                // value without a time zone is taken as local time.
                if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal, out val))
                    return val;
                throw new ApplicationException(string.Format("Unknown date value '{0}' for '{1}' in row {2}.", s, columnName, rowIndex));
            }

            // Any other type, such as 'string', keeps the trimmed text.
            return s;
        }

        /// <summary>
        /// Typed reader: creates one T per record, sets each public property of T whose name
        /// matches a header, then applies registered defaults for properties missing from the
        /// headers. T needs a parameterless constructor and a settable property for each matched
        /// column.
        /// </summary>
        private object LoadCsvFile<T>(string filename, char delimiter, string[] properties, string[] propertyTypes, object[] propertyDefaults) where T : new()
        {
            try
            {
                var props = typeof(T).GetProperties();
                // Headers are matched against T's property names exactly, with case.
                var propertyByName = props.ToDictionary(p => p.Name);

                using (var fileReader = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var sr = new StreamReader(fileReader, true))
                    {
                        using (var csv = new LumenWorks.Framework.IO.Csv.CsvReader(sr, true, delimiter))
                        {
                            var columnCount = csv.FieldCount;
                            var headers = csv.GetFieldHeaders();

                            int?[] columnIndexToPropertyIndex;
                            Dictionary<string, object> unassignedPropertyDefaults;
                            CalculateMeta(properties, propertyDefaults, headers, out columnIndexToPropertyIndex, out unassignedPropertyDefaults);

                            var result = new List<T>();
                            while (csv.ReadNextRecord())
                            {
                                var row = new T();
                                for (var columnIndex = 0; columnIndex < columnCount; columnIndex++)
                                {
                                    // Any header that names a public property of T is assigned,
                                    // even when that column is not a registered property; only the
                                    // default fallback needs a registration.
                                    if (propertyByName.TryGetValue(headers[columnIndex], out PropertyInfo propertyInfo))
                                    {
                                        try
                                        {
                                            var converter = TypeDescriptor.GetConverter(propertyInfo.PropertyType);
                                            var s = csv[columnIndex];

                                            object value = null;
                                            // Bool cells are matched on the raw, untrimmed text in
                                            // any letter case. Unknown text such as 'yes' leaves
                                            // value null and goes to the converter.
                                            if (propertyInfo.PropertyType == typeof(bool))
                                            {
                                                var text = s.ToLower();
                                                if (text == "" || text == "0" || text == "false")
                                                    value = false;
                                                else if (text == "1" || text == "true")
                                                    value = true;
                                            }
                                            else if (typeof(IEnumerationSet).IsAssignableFrom(propertyInfo.PropertyType))
                                            {
                                                // Enumeration sets are built by name: the set type
                                                // needs a parameterless constructor, and each listed
                                                // name that is a public property of the set type is
                                                // set to true.
                                                var temp = (IEnumerationSet)Activator.CreateInstance(propertyInfo.PropertyType);
                                                // Spaces are removed before splitting, so 'Red,
                                                // Blue' gives the parts 'Red' and 'Blue'.
                                                var parts = s.Replace(" ", "").Split(',');

                                                foreach (var part in parts)
                                                {
                                                    // Names with no matching property are skipped
                                                    // without error.
                                                    var autoProp = propertyInfo.PropertyType.GetProperty(part);

                                                    if (autoProp != null)
                                                    {
                                                        autoProp.SetValue(temp, true);
                                                    }
                                                }

                                                // The set is never null, so the converter and
                                                // default steps below leave it unchanged.
                                                value = temp;
                                            }

                                            // Other types, and bool text that matched neither
                                            // list, go through the type's converter with the
                                            // invariant culture on the untrimmed cell.
                                            if (value == null)
                                                value = converter.ConvertFromInvariantString(csv[columnIndex]);
                                            // A null result takes the registered default only when
                                            // the column maps to a registered property.
                                            if (value == null && columnIndexToPropertyIndex[columnIndex].HasValue)
                                                value = propertyDefaults[columnIndexToPropertyIndex[columnIndex].Value];
                                            // A property without a setter makes SetValue throw;
                                            // that error is logged and rethrown below.
                                            propertyInfo.SetValue(row, value);
                                        }
                                        catch (Exception ex)
                                        {
                                            // Logs the raw cell, target type, record index and
                                            // column before rethrowing, because the outer catch
                                            // reports only the file name and message.
                                            Logger.Error(string.Format("Could not convert value '{0}' to type '{1}' (line {2} for column '{3}': {4}", csv[columnIndex], propertyInfo.PropertyType, csv.CurrentRecordIndex, headers[columnIndex], ex.Message));
                                            throw;
                                        }
                                    }
                                }

                                // Defaults for registered properties absent from the headers are
                                // applied to every row. Each such name must also be a property of
                                // T, or the lookup below throws KeyNotFoundException.
                                foreach (var item in unassignedPropertyDefaults)
                                {
                                    var propertyInfo = propertyByName[item.Key];
                                    try
                                    {
                                        BaseModelUtility.AssignProperty(propertyInfo, row, item.Value);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Error(string.Format("Could not convert default value '{0}' to type '{1}' (line {2} for property '{3}': {4}", item.Value, propertyInfo.PropertyType, csv.CurrentRecordIndex, item.Key, ex.Message));
                                        throw;
                                    }
                                }

                                result.Add(row);
                            }

                            // This list of T becomes the cached Result that LoadAndSliceFile<T>
                            // casts back to List<T>.
                            return result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // As in the generic reader, the original exception is logged, and a new
                // ApplicationException carries only its message.
                Logger.Error("Failed to load CSV data file from '" + filename + "'", ex);
                throw new ApplicationException("Failed to load CSV data file from '" + filename + "': " + ex.Message);
            }
        }
    }
}
