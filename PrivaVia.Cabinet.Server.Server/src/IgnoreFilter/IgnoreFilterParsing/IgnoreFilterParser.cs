/*
 * Loads every ignore filter file under a watched directory into a cache of IgnoreFilterContainers
 * keyed by each filter's Key. The constructors configure the FileWatchParser base, whose Parse
 * override rebuilds the cache, and GetPublicDisclosureIgnoreFilter reads from that cache through
 * GetElement. A file that fails to parse or validate is logged and skipped, so the scan continues
 * with the other files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.ErrorHandling;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.IgnoreFilter.IgnoreFilterParsing
{
    public class IgnoreFilterParser : FileWatchParser<string, IgnoreFilterContainers>
    {
        private static ILog Logger = LogManager.GetLogger(typeof(IgnoreFilterParser));

        private static object IgnoreFilterSerializerLock = new object();
        static private XmlSerializer _ignoreFilterSerializer;
        /// <summary>
        /// Created on first use and then shared by every parser instance; the empty overrides leave
        /// the XmlSerializer attributes on IgnoreFilterDefinition in charge.
        /// </summary>
        static private XmlSerializer IgnoreFilterSerializer
        {
            get
            {
                if (_ignoreFilterSerializer == null)
                {
                    var attribs = new XmlAttributeOverrides();
                    _ignoreFilterSerializer = new XmlSerializer(typeof(IgnoreFilterDefinition), attribs);
                }
                return _ignoreFilterSerializer;
            }
        }

        public IgnoreFilterParser()
        {
            // Subdirectories are watched as well, which matches the recursive file search in
            // Parse.
            Watcher.IncludeSubdirectories = true;
            FileExtension = ".config";
            SetAppSettingsKeyAndDefaultValueDir(
                "IgnoreFilterDir",
                "/IgnoreFilters");
            
            // When no schema directory is configured, combining with an empty string leaves
            // SchemaPath equal to DirectoryPath.
            SchemaPath = Path.Combine(DirectoryPath, (string)IgnoreFilterAppSettings.SchemaDir ?? String.Empty);


        }

        /// <summary>
        /// this() runs first, so the watcher and file extension settings are kept and only the
        /// directory changes.
        /// </summary>
        public IgnoreFilterParser(string fieldMappingDirectory) : this()
        {
            // Overrides the directory chosen by the parameterless constructor. SchemaPath is
            // computed again so that it follows the new directory.
            DirectoryPath = fieldMappingDirectory;
            SchemaPath = Path.Combine(DirectoryPath, (string)IgnoreFilterAppSettings.SchemaDir ?? String.Empty);
        }

        public IgnoreFilterContainers GetPublicDisclosureIgnoreFilter()
        {
            return GetElement("PublicDisclosure", false);
        }

        protected override void Parse()
        {
            // Filled separately and assigned to LocalCache only after the loop, so a scan that
            // ends in an unhandled exception leaves the previous cache in place.
            var newLocalCache = new Dictionary<string, IgnoreFilterContainers>();

            Logger.DebugFormat("Parse ignore filters - scanning directory '{0}'.", DirectoryPath);

            // A missing directory gives an empty cache rather than keeping the old filters.
            if (Directory.Exists(DirectoryPath))
            {
                var settings = CreateXmlReaderSettings("filter.xsd", SchemaPath, "Ignore filters");
                foreach (var file in Directory.EnumerateFiles(DirectoryPath, ExtensionWildCard, SearchOption.AllDirectories))
                {
                    Logger.DebugFormat("Parse ignore filter '{0}'.", file);

                    try
                    {
                        var filter = ParseIgnoreFilterFile(file, settings);

                        // With duplicate keys the first file enumerated wins, and
                        // Directory.EnumerateFiles promises no particular order.
                        if (newLocalCache.ContainsKey(filter.Key))
                        {
                            Logger.WarnFormat("Found two field mappings with the same key: '{0}' only one will be parsed and is usable", filter.Key);
                        }
                        else
                        {
                            newLocalCache.Add(filter.Key, new IgnoreFilterContainers(filter));
                        }
                    }
                    catch (ParserException exception)
                    {
                        // Parser, validation and missing-resource failures cost only the current
                        // file; any other exception type ends Parse.
                        Logger.Warn(exception.Message, exception);
                    }
                    catch (ValidationException exception)
                    {
                        Logger.Warn(exception);
                    }
                    catch (MissingResourceException exception)
                    {
                        Logger.Warn(exception.Message, exception);
                    }
                }
            }

            LocalCache = newLocalCache;
        }
        private IgnoreFilterDefinition ParseIgnoreFilterFile(string filename, XmlReaderSettings settings)
        {
            IgnoreFilterDefinition def = this.Deserialize<IgnoreFilterDefinition>(filename, IgnoreFilterSerializer, IgnoreFilterSerializerLock, settings);
            return def;
        }
    }
}
