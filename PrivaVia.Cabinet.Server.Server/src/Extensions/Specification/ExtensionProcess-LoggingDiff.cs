/*
 * Holds the logging part of an extension process specification: named XPath expressions plus the
 * namespace prefixes they use. It compares an old and a new XML document against these
 * expressions. GetDiff registers the same namespaces on a manager for each document and evaluates
 * every XPath on both. It then pairs the selected nodes by position and records a diff for each
 * pair whose values differ. The diff, element and namespace classes only hold the strings
 * involved.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using PrivaVia.Product.F2.Common;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.Extensions.Specification
{
    public class ExtensionProcessLogging
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ExtensionProcessLogging));

        /// <summary>
        /// Filled by AddLoggedElement in specification order. GetDiff walks it in that order, so
        /// diffs come out grouped by logged element.
        /// </summary>
        private IList<ExtensionProcessLoggingElement> LoggedElementList { get; set; }
        public IEnumerable<ExtensionProcessLoggingElement> LoggedElements => LoggedElementList;

        private List<ExtensionProcessNamespace> NamespaceList { get; set; }
        public IEnumerable<ExtensionProcessNamespace> Namespaces => NamespaceList;

        public ExtensionProcessLogging()
        {
            LoggedElementList = new List<ExtensionProcessLoggingElement>();
            NamespaceList = new List<ExtensionProcessNamespace>();
        }

        public void AddLoggedElement(string name, string elementXPathReference)
        {
            LoggedElementList.Add(new ExtensionProcessLoggingElement(name, elementXPathReference));
        }

        public void AddNamespace(string prefix, string uri)
        {
            NamespaceList.Add(new ExtensionProcessNamespace(prefix, uri));
        }

        /// <summary>
        /// Returns an empty list when nothing changed, and the debug flag only adds log output. An
        /// invalid XPath surfaces as ExtensionProcessSpecificationException.
        /// </summary>
        public IList<ExtensionProcessLoggingDiff> GetDiff(XmlDocument oldDoc, XmlDocument newDoc, bool debug)
        {
            // Each document gets its own manager built on that document's NameTable, and each
            // manager is passed only with its own document to SelectNodes.
            var oldXmlNamespacemanager = new XmlNamespaceManager(oldDoc.NameTable);
            foreach (var ns in Namespaces)
            {
                if (debug) Logger.Debug($"Adding namespace '{ns.Uri}' as '{ns.Prefix}' for old XML.");
                oldXmlNamespacemanager.AddNamespace(ns.Prefix, ns.Uri);
            }
            var newXmlNamespacemanager = new XmlNamespaceManager(newDoc.NameTable);
            foreach (var ns in Namespaces)
            {
                if (debug) Logger.Debug($"Adding namespace '{ns.Uri}' as '{ns.Prefix}' for new XML.");
                newXmlNamespacemanager.AddNamespace(ns.Prefix, ns.Uri);
            }

            var logDiff = new List<ExtensionProcessLoggingDiff>();

            foreach (var loggedElement in LoggedElementList)
            {
                string xPath = loggedElement.ElementXPathReference;
                try
                {
                    var oldNodes = oldDoc.SelectNodes(xPath, oldXmlNamespacemanager);
                    var newNodes = newDoc.SelectNodes(xPath, newXmlNamespacemanager);
                    if (debug)
                    {
                        Logger.Debug($"Extracted old nodes from xpath '{xPath}'. Got {oldNodes.Count} nodes.");
                        Logger.Debug($"Extracted new nodes from xpath '{xPath}'. Got {newNodes.Count} nodes.");
                    }

                    // Nodes are matched by position. With 2 old nodes and 3 new ones, i runs from
                    // 0 to 2. At i = 2 the missing old node counts as "", so a non-empty third new
                    // value is logged as a change from "".
                    for (int i = 0; i < System.Math.Max(oldNodes.Count, newNodes.Count); i++)
                    {
                        var oldNode = i < oldNodes.Count ? oldNodes[i] : null;
                        var newNode = i < newNodes.Count ? newNodes[i] : null;

                        // The node's Value is compared, not its InnerText. System.Xml gives null
                        // for an element node's Value, so an XPath must select text or attribute
                        // nodes for its changes to show.
                        string oldValue = oldNode == null ? "" : oldNode.Value;
                        string newValue = newNode == null ? "" : newNode.Value;

                        // only logged if the elements have different values (i.e. changed)
                        if (oldValue != newValue) logDiff.Add(new ExtensionProcessLoggingDiff(loggedElement.Name, oldValue, newValue));
                    }
                }
                catch (XPathException ex)
                {
                    // Rethrown with the failing XPath in the message and the XPathException kept
                    // as the inner exception.
                    throw new ExtensionProcessSpecificationException($"Error in XPath specification of logging data. XPath = '{xPath}'. Error message = '{ex.Message}'.", ex);
                }
            }

            return logDiff;
        }
    }

    /// <summary>
    /// One changed value. Key is the logged element's Name, and either value is "" when a position
    /// exists on one side only.
    /// </summary>
    public class ExtensionProcessLoggingDiff
    {
        public string Key { get; private set; }
        public string OldValue { get; private set; }
        public string NewValue { get; private set; }

        public ExtensionProcessLoggingDiff(string key, string oldValue, string newValue)
        {
            Key = key;
            OldValue = oldValue;
            NewValue = newValue;
        }
    }

    /// <summary>
    /// Name becomes the diff's Key, and ElementXPathReference is evaluated against both documents.
    /// </summary>
    public class ExtensionProcessLoggingElement
    {
        public string Name { get; private set; }
        public string ElementXPathReference { get; private set; }

        public ExtensionProcessLoggingElement(string name, string elementXPathReference)
        {
            Name = name;
            ElementXPathReference = elementXPathReference;
        }
    }

    /// <summary>
    /// A prefix usable in the XPaths and the namespace URI it maps to, registered on each
    /// XmlNamespaceManager in GetDiff.
    /// </summary>
    public class ExtensionProcessNamespace
    {
        public string Prefix { get; private set; }
        public string Uri { get; private set; }

        public ExtensionProcessNamespace(string prefix, string uri)
        {
            Prefix = prefix;
            Uri = uri;
        }
    }
}
