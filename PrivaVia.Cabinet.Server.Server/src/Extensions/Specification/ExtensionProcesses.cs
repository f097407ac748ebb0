using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace PrivaVia.Cabinet.Server.Server.Extensions.Specification
{
    public class ExtensionProcessSpecificationSet : Dictionary<string, ExtensionProcessSpecification>
    {
        /// <summary>
        /// Cached after the first parse. The lazy check in Instance is not synchronized, so
        /// concurrent first access may parse the files more than once, and the last result wins.
        /// </summary>
        private static ExtensionProcessSpecificationSet _instance = null;

        /// <summary>
        /// Access the current instance of the specification set. 
        /// If not set, then parse the Process configuration files
        /// and add it to the instance of this class
        /// </summary>
        public static ExtensionProcessSpecificationSet Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = ParseExtensionProcessSpecificationSet();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The directory in which to read process specification files
        /// </summary>
        public static string ProcessDescriptionDir { get; set; }

        /// <summary>
        /// Utility method for clearing the instance of this class.
        /// Forces a reparse of the Process configuration files when requested.
        /// </summary>
        public static void ClearSpecificationSet()
        {
            _instance = null;
        }

        /// <summary>
        /// Relative directory, resolved against the application base directory in
        /// ParseExtensionProcessSpecificationSet().
        /// </summary>
        static ExtensionProcessSpecificationSet()
        {
            _instance = null;
            ProcessDescriptionDir = "Extensions\\Processes";
        }

        /// <summary>
        /// Highest-level API for acquiring a set of process definitions;
        /// parses XML file entries in the ProcessDescriptionDir into a
        /// corresponding process specification.
        /// </summary>
        /// <returns>A ExtensionProcessSpecificationSet containing all the found process specifications</returns>
        public static ExtensionProcessSpecificationSet ParseExtensionProcessSpecificationSet()
        {
            string configFileDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ProcessDescriptionDir);
            return ParseExtensionProcessSpecificationSet(configFileDir);
        }

        /// <summary>
        /// Highest-level API for acquiring a set of process definitions;
        /// parses XML file entries in hte specified configFileDir into a
        /// corresponding process specification.
        /// </summary>
        /// <param name="configFileDir">The directory in which to look for process specification files (.xml files)</param>
        /// <returns>A ExtensionProcessSpecificationSet containing all the found process specifications</returns>
        public static ExtensionProcessSpecificationSet ParseExtensionProcessSpecificationSet(string configFileDir)
        {
            var processSpecificationSet = new ExtensionProcessSpecificationSet();
            // A missing directory gives an empty set rather than an error.
            if (!Directory.Exists(configFileDir)) return processSpecificationSet; // if the Extensions folder does not yet exist there will not be any process definitions
            foreach (var processDefFile in Directory.GetFiles(configFileDir, "*.xml"))
            {
                // The names parsed so far are passed in, so a second file with the same process
                // name throws instead of silently replacing the first. The indexer assignment
                // below therefore never overwrites an entry.
                var proc = ParseExtensionProcessSpecificationFile(processDefFile, processSpecificationSet.Keys.ToList());
                processSpecificationSet[proc.ProcessName] = proc;
            }
            return processSpecificationSet;
        }

        /// <summary>
        /// Parses a process specification file.
        /// </summary>
        /// <param name="fileName">Full filename of process specification file.</param>
        /// <param name="keys">A list of name keys. Used to ensure process name uniqueness. If null, no test is made.</param>
        /// <returns>A ExtensionProcessSpecification object</returns>
        /// <exception cref="ExtensionProcessSpecificationException">In case of any error with the file content</exception>
        public static ExtensionProcessSpecification ParseExtensionProcessSpecificationFile(string fileName, List<string> keys = null)
        {
            try
            {
                var doc = new XmlDocument();
                doc.Load(fileName);
                // Takes the first element named "Process" anywhere in the file. The section
                // queries below use absolute paths from /Process, so they only match when Process
                // is the document root.
                var nodes = doc.GetElementsByTagName("Process");
                if (nodes.Count == 0) throw new ExtensionProcessSpecificationException($"Missing 'Process' root element in extension process definition file '{fileName}'.");
                var element = nodes[0] as XmlElement;
                string processName = element.GetAttribute("Name");
                if (string.IsNullOrEmpty(processName)) throw new ExtensionProcessSpecificationException($"Missing 'Name' attribute in 'Process' root element in extension process definition file '{fileName}'.");
                if (keys != null && keys.Contains(processName)) throw new ExtensionProcessSpecificationException($"Duplicate process name '{processName}' in extension process definition file '{fileName}'.");
                string processEntityType = element.GetAttribute("EntityType");
                if (string.IsNullOrEmpty(processEntityType)) throw new ExtensionProcessSpecificationException($"Missing 'EntityType' attribute in 'Process' root element in extension process definition file '{fileName}'.");
                string initiallyEnabledString = element.GetAttribute("InitiallyEnabled");
                // An absent or empty InitiallyEnabled means false. Any other non-boolean text is
                // rejected.
                bool initiallyEnabled = false;
                if (!string.IsNullOrEmpty(initiallyEnabledString))
                {
                    if (!bool.TryParse(initiallyEnabledString, out initiallyEnabled)) throw new ExtensionProcessSpecificationException($"Attribute 'InitiallyEnabled' is not a bool (in 'Process' root element in extension process definition file '{fileName}').");
                }
                var processSpec = new ExtensionProcessSpecification(processName, processEntityType, initiallyEnabled);

                string debug = element.GetAttribute("Debug");
                // Unlike InitiallyEnabled, an invalid Debug value does not throw; TryParse leaves
                // it false.
                bool.TryParse(debug, out bool debugValue);
                processSpec.EnableDebugging = debugValue;

                // parse FulltextSearch element
                foreach (XmlNode searchableElementNode in doc.SelectNodes("/Process/FulltextSearch/SearchableElement"))
                {
                    processSpec.FulltextSearch.AddSearchableElement(searchableElementNode.InnerText);
                }

                ParseNamespaces(doc, "/Process/FulltextSearch/Namespace", processSpec.FulltextSearch.AddNamespace);

                // parse Logging element
                foreach (XmlElement loggedElement in doc.SelectNodes("/Process/Logging/LoggedElement"))
                {
                    string name = loggedElement.GetAttribute("Name");
                    processSpec.Logging.AddLoggedElement(name, loggedElement.InnerText);
                }

                ParseNamespaces(doc, "/Process/Logging/Namespace", processSpec.Logging.AddNamespace);

                // parse Assemblies element (optional)
                foreach (XmlNode assemblyNode in doc.SelectNodes("/Process/Assemblies/Assembly"))
                {
                    // Throws NullReferenceException, not a specification exception, when an
                    // Assembly element has no Name attribute.
                    processSpec.AddAssembly(assemblyNode.Attributes["Name"].Value);
                }

                // parse SearchableElementConstituents element (optional)
                ParseNamespaces(doc, "/Process/SearchableElementConstituents/Namespace", processSpec.SearchableElementConstituents.AddNamespace);

                foreach (XmlElement elementSpecNode in doc.SelectNodes("/Process/SearchableElementConstituents/ElementSpecification"))
                {
                    processSpec.SearchableElementConstituents.AddElementSpecificationXPath(elementSpecNode.InnerText);
                }

                foreach (XmlElement constituentSpecNode in doc.SelectNodes("/Process/SearchableElementConstituents/ConstituentSpecification"))
                {
                    string name = constituentSpecNode.GetAttribute("Name");
                    if (string.IsNullOrEmpty(name)) throw new ExtensionProcessSpecificationException($"Missing 'Name' attribute in 'ConstituentSpecification' element in extension process definition file '{fileName}'.");
                    processSpec.SearchableElementConstituents.AddConstituentSpecification(name, constituentSpecNode.InnerText);
                }

                // parse SearchData element (optional)
                ParseNamespaces(doc, "/Process/SearchData/Namespace", processSpec.SearchData.AddNamespace);
                foreach (XmlElement columnSpecificationNode in doc.SelectNodes("/Process/SearchData/ColumnSpecification"))
                {
                    string name = columnSpecificationNode.GetAttribute("Name");
                    if (string.IsNullOrEmpty(name)) throw new ExtensionProcessSpecificationException($"Missing 'Name' attribute in 'ColumnSpecification' element in extension process definition file '{fileName}'.");
                    processSpec.SearchData.AddColumnSpecification(name, columnSpecificationNode.InnerText);
                }

                return processSpec;
            }
            catch (XmlException ex)
            {
                string msg = $"Got XML parse error while reading extension process definition file '{fileName}'. Error message = '{ex.Message}'.";
                throw new ExtensionProcessSpecificationException(msg, ex);
            }
        }

        /// <summary>
        /// Reads Prefix/Uri pairs from every element matched by xpath. Both attributes are required
        /// and non-empty, and each pair is passed to the given add method.
        /// </summary>
        private static void ParseNamespaces(XmlDocument doc, string xpath, Action<string, string> addToSpecification)
        {
            foreach (XmlElement namespaceNode in doc.SelectNodes(xpath))
            {
                string prefix = namespaceNode.GetAttribute("Prefix");
                string uri = namespaceNode.GetAttribute("Uri");
                if (string.IsNullOrEmpty(prefix)) throw new ExtensionProcessSpecificationException($"Missing or empty 'Prefix' attribute in {xpath} element.");
                if (string.IsNullOrEmpty(uri)) throw new ExtensionProcessSpecificationException($"Missing or empty 'Uri' attribute in {xpath} element.");
                addToSpecification(prefix, uri);
            }
        }
    }

    /// <summary>
    /// Column specifications keep a reference to this object, presumably so they can reach its
    /// namespaces.
    /// </summary>
    public class ExtensionSearchDataSpecification
    {
        private List<ExtensionProcessNamespace> NamespaceList { get; set; }
        public IEnumerable<ExtensionProcessNamespace> Namespaces => NamespaceList;

        private List<ColumnSpecification> ColumnSpecificationList { get; set; }
        public IEnumerable<ColumnSpecification> ColumnSpecifications => ColumnSpecificationList;

        public ExtensionSearchDataSpecification()
        {
            NamespaceList = new List<ExtensionProcessNamespace>();
            ColumnSpecificationList = new List<ColumnSpecification>();
        }

        public void AddNamespace(string prefix, string uri)
        {
            NamespaceList.Add(new ExtensionProcessNamespace(prefix, uri));
        }

        public void AddColumnSpecification(string name, string elementXPathReference)
        {
            // Column names must be unique within one process definition. A duplicate throws while
            // the file is parsed.
            if (ColumnSpecificationList.Exists(c => c.Name == name)) throw new ExtensionProcessSpecificationException($"A column with the name '{name}' is already defined. Names in Columnspecifications must be unique withing the process-definition");
            ColumnSpecificationList.Add(new ColumnSpecification(name, elementXPathReference, this));
        }
    }
}
