/*
 * Holds one extension process definition (name, the node type it applies to, enabled flag,
 * assemblies and sub-specifications) and offers static helpers that evaluate XPath expressions
 * against XML. The constructor fixes the node type and creates empty sub-specification objects for
 * callers to fill, and assemblies are appended through AddAssembly. The XML helpers build on one
 * another: ExtractNodesFromXml does the selection, ExtractFromXml turns the nodes into their Value
 * strings, and ExtractAndConcatenateFromXml joins those strings with a separator.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using PrivaVia.Cabinet.Server.Server.Extensions.Specification;
using log4net;
using PrivaVia.Product.F2.Common;
using PrivaVia.StringUtility;

namespace PrivaVia.Cabinet.Server.Server.Extensions
{
    public class ExtensionProcessSpecification
    {
        #pragma warning disable 1591
        private static ILog Logger = LogManager.GetLogger(typeof (ExtensionProcessSpecification));
        private List<ExtensionProcessAssembly> AssemblyList { get; set; }

        public string ProcessName { get; private set; }
        /// <summary>
        /// Null means the process is not tied to a node type (the "None" setting).
        /// </summary>
        public NodeTypes? ProcessType { get; private set; }
        public bool InitiallyEnabled { get; private set; }
        public IEnumerable<ExtensionProcessAssembly> Assemblies { get { return AssemblyList; } }
        public ExtensionProcessFulltextSearch FulltextSearch { get; private set; }
        public ExtensionProcessLogging Logging { get; private set; }
        public ExtensionSearchDataSpecification SearchData { get; private set; }
        public SearchableElementConstituentsSpecification SearchableElementConstituents { get; private set; }
        
        public bool EnableDebugging { get; set; }

        public ExtensionProcessSpecification(string processName, string processType, bool initiallyEnabled)
        {
            ProcessName = processName;

            // Matching is exact and case-sensitive. "Dossier" and "Case" map to node types and
            // "None" maps to null. Anything else, including "case", throws before the other fields
            // are set.
            if (processType == "Dossier")
                ProcessType = NodeTypes.EsdhDossier;
            else if (processType == "Case")
                ProcessType = NodeTypes.EsdhCase;
            else if (processType == "None")
                ProcessType = null;
            else
                throw new ExtensionProcessSpecificationException(string.Format("Could not convert 'Type' attribute with value '{0}' to any known NodeTypes enum.", processType));

            InitiallyEnabled = initiallyEnabled;

            // Every sub-specification starts non-null and empty.
            AssemblyList = new List<ExtensionProcessAssembly>();
            FulltextSearch = new ExtensionProcessFulltextSearch();
            Logging = new ExtensionProcessLogging();
            SearchData = new ExtensionSearchDataSpecification();
            SearchableElementConstituents = new SearchableElementConstituentsSpecification();
        }

        public void AddAssembly(string assemblyName)
        {
            AssemblyList.Add(new ExtensionProcessAssembly(assemblyName));
        }

        public static string ExtractAndConcatenateFromXml(XmlDocument xml, bool debug, IEnumerable<ExtensionProcessNamespace> namespaces, IEnumerable<string> xPathExpressions, string separator)
        {
            // Values are joined in the order ExtractFromXml returns them.
            return StringUtility.Utility.Join(separator, ExtractFromXml(xml, debug, namespaces, xPathExpressions));
        }

        public static List<string> ExtractFromXml(XmlDocument xml, bool debug, IEnumerable<ExtensionProcessNamespace> namespaces, IEnumerable<string> xPathExpressions)
        {
            List<string> results = new List<string>();
            var nodes = ExtractNodesFromXml(xml, debug, namespaces, xPathExpressions);
            foreach (var node in nodes)
            {
                // XmlNode.Value holds the text for attribute and text nodes but is null for
                // element nodes, so an expression that selects an element adds a null entry.
                results.Add(node.Value);
            }

            return results;
        }

        public static List<XmlNode> ExtractNodesFromXml(XmlDocument doc, bool debug, IEnumerable<ExtensionProcessNamespace> namespaces, IEnumerable<string> xPathExpressions)
        {
            // With debug on, the whole document is written to the debug log.
            if (debug)
                Logger.Debug("Extract XML:\n" + doc.OuterXml + ".");

            // Prefixes are registered on a manager bound to this document's name table. A prefix
            // used in an expression but missing from namespaces makes selection fail with an
            // XPathException.
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(doc.NameTable);
            foreach (var ns in namespaces)
            {
                if (debug)
                    Logger.Debug($"Add namespace '{ns.Uri}' as '{ns.Prefix}'.");
                namespaceManager.AddNamespace(ns.Prefix, ns.Uri);
            }

            List<XmlNode> results = new List<XmlNode>();
            // Results keep expression order, then document order within each expression. A node
            // matched by two expressions appears twice.
            foreach (var xPathExpr in xPathExpressions)
            {
                try
                {
                    var nodes = doc.SelectNodes(xPathExpr, namespaceManager);
                    if (debug)
                        Logger.Debug($"Extracted nodes from xpath '{xPathExpr}'. Got {nodes.Count} nodes.");
                    foreach (XmlNode node in nodes)
                    {
                        results.Add(node);
                    }
                }
                catch (XPathException xPathExc)
                {
                    // Bad XPath is reported as a specification error that names the expression,
                    // with the original exception kept as the inner exception.
                    throw new ExtensionProcessSpecificationException(string.Format("Error in XPath specification. XPath = '{0}'. Error message = '{1}'.", xPathExpr, xPathExc.Message), xPathExc);
                }
            }

            return results;
        }

        /// <summary>
        /// Evaluates each expression relative to node and takes InnerText, so an element match
        /// yields its concatenated text. No namespace manager is passed, and XPath errors here are
        /// not wrapped.
        /// </summary>
        public static List<string> ExtractFromXmlNode(XmlNode node, IEnumerable<string> xPathExpressions)
        {
            List<string> results = new List<string>();
            foreach (var xPathExpr in xPathExpressions)
            {
                foreach (XmlNode tmpNode in node.SelectNodes(xPathExpr))
                    results.Add(tmpNode.InnerText);
            }

            return results;
        }
        #pragma warning restore 1591
    }
}
