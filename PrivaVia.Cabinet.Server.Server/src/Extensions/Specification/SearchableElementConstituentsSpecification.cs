/*
 * Describes how to pull searchable element constituents out of extension XML. Element XPaths
 * select the elements, then each named constituent XPath is evaluated relative to each selected
 * element. Both steps use ExtensionProcessSpecification helpers. The result is a flat list of
 * name/value records, each tagged with the 1-based position of its element.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Extensions.Specification
{
    public class SearchableElementConstituentsSpecification
    {
        public List<ExtensionProcessNamespace> NamespaceList { get; private set; }
        public List<string> ElementSpecificationXPathList { get; private set; }
        public List<ConstituentSpecification> ConstituentSpecificationList { get; private set; }

        public SearchableElementConstituentsSpecification()
        {
            NamespaceList = new List<ExtensionProcessNamespace>();
            ElementSpecificationXPathList = new List<string>();
            ConstituentSpecificationList = new List<ConstituentSpecification>();
        }

        public void AddNamespace(string prefix, string uri)
        {
            NamespaceList.Add(new ExtensionProcessNamespace(prefix, uri));
        }

        public void AddElementSpecificationXPath(string xPath)
        {
            ElementSpecificationXPathList.Add(xPath);
        }

        public void AddConstituentSpecification(string name, string xPath)
        {
            ConstituentSpecificationList.Add(new ConstituentSpecification{ Name = name, XPath = xPath });
        }

        /// <summary>
        /// Suppose two elements are selected and constituents "A" and "B" each match once per
        /// element. Then four records come back, with Index 1, 1, 2, 2. warningMessages stays null
        /// when no warning arose, so callers must test for null.
        /// </summary>
        public List<ExtensionDataSearchableElementConstituent> ExtractSearchableElementConstituentsFromXml(XmlDocument xml, bool debug, out List<string> warningMessages)
        {
            var constituents = new List<ExtensionDataSearchableElementConstituent>();
            int nodeIndex = 0;


            List<string> warnings = null;
            var elements = ExtensionProcessSpecification.ExtractNodesFromXml(xml, debug, NamespaceList, ElementSpecificationXPathList);
            foreach (var node in elements)
            {
                // The counter is incremented before use, so indices start at 1. An element whose
                // constituents match nothing still uses up an index.
                nodeIndex++;
                foreach (var constituentSpec in ConstituentSpecificationList)
                {
                    var extractedValues = ExtensionProcessSpecification.ExtractFromXmlNode(node, new List<string> { constituentSpec.XPath });
                    // Each constituent may give at most one value per element. If there are more,
                    // a warning is added and all the values are dropped, not just the extras. Zero
                    // matches simply add no record.
                    if (extractedValues.Count > 1)
                    {
                        if (warnings == null) warnings = new List<string>();
                        warnings.Add($"Found {extractedValues.Count} constituents for constituent specification '{constituentSpec.Name}' (xpath = '{constituentSpec.XPath}'); expected at most one. Skipping this constituent specification...");
                        extractedValues.Clear();
                    }
                    foreach (var value in extractedValues)
                    {
                        constituents.Add(new ExtensionDataSearchableElementConstituent {Index = nodeIndex, Key = constituentSpec.Name, Value = value});
                    }
                }
            }

            warningMessages = warnings;
            return constituents;

        }

    }
}
