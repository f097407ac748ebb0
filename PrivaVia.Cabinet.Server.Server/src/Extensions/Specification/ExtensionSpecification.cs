/*
 * Describes how searchable text is pulled from extension XML data. A column specification holds
 * one XPath, while the full-text search object collects many along with their namespaces. Both
 * delegate to ExtensionProcessSpecification.ExtractAndConcatenateFromXml; a column passes "; " as
 * the separator and full-text search passes a single space.
 */
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using PrivaVia.StringUtility;

namespace PrivaVia.Cabinet.Server.Server.Extensions.Specification
{
    public class ColumnSpecification
    {
        public string Name { get; private set; }
        public string ElementXPathReference { get; private set; }
        private ExtensionSearchDataSpecification SearchData { get; set; }

        public ColumnSpecification(string name, string elementXPathReference, ExtensionSearchDataSpecification searchData)
        {
            Name = name;
            ElementXPathReference = elementXPathReference;
            // searchData must not be null, since extraction reads its Namespaces.
            SearchData = searchData;
        }

        public string ExtractSearchDataFromXmlData(XmlDocument xml, bool debug)
        {
            // Wraps the single XPath in a one-item list to reuse the shared extractor, passing the
            // column's namespaces and "; " as the separator.
            return ExtensionProcessSpecification.ExtractAndConcatenateFromXml(xml, debug, SearchData.Namespaces, new List<string>{ElementXPathReference}, separator: "; ");
        }
    }

    public class ConstituentSpecification
    {
        public string Name { get; set; }
        public string XPath { get; set; }
    }

    public class ExtensionProcessFulltextSearch
    {
        /// <summary>
        /// Lists are private and exposed only as IEnumerable, so the public API adds entries only
        /// through AddSearchableElement and AddNamespace.
        /// </summary>
        private List<ExtensionProcessFulltextSearchElement> SearchableElementList { get; set; }
        public IEnumerable<ExtensionProcessFulltextSearchElement> SearchableElements => SearchableElementList;

        private List<ExtensionProcessNamespace> NamespaceList { get; set; }
        public IEnumerable<ExtensionProcessNamespace> Namespaces => NamespaceList;

        public ExtensionProcessFulltextSearch()
        {
            SearchableElementList = new List<ExtensionProcessFulltextSearchElement>();
            NamespaceList = new List<ExtensionProcessNamespace>();
        }

        public void AddSearchableElement(string elementXPathReference)
        {
            SearchableElementList.Add(new ExtensionProcessFulltextSearchElement(elementXPathReference));
        }

        public void AddNamespace(string prefix, string uri)
        {
            NamespaceList.Add(new ExtensionProcessNamespace(prefix, uri));
        }

        public string ExtractSearchableTextFromXmlData(XmlDocument xml, bool debug)
        {
            // Passes every registered XPath, in the order added, together with all registered
            // namespaces.
            return ExtensionProcessSpecification.ExtractAndConcatenateFromXml(xml, debug, Namespaces, SearchableElements.Select(e => e.ElementXPathReference), separator: " ");
        }
    }

    public class ExtensionProcessFulltextSearchElement
    {
        public string ElementXPathReference { get; private set; }

        public ExtensionProcessFulltextSearchElement(string elementXPathReference)
        {
            ElementXPathReference = elementXPathReference;
        }
    }
}
