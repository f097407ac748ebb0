using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml.XPath;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace PrivaVia.Utility.XmlExtensions
{
    /// <summary>
    /// a number of extension methods that perform common Xml operations more elegantly
    /// </summary>
    public static class XmlExtensions
    {
        /// <summary>
        /// a helper method to clean up the many places where I'm accessing trimmed Value properties of XElements
        /// </summary>
        /// <param name="element">the element to be trimmed</param>
        public static string ValueTrimmed(this XElement element)
        {
            // Null or empty values are returned unchanged, so a null Value stays null rather than
            // failing on Trim.
            if (string.IsNullOrEmpty(element.Value)) return element.Value;
            return element.Value.Trim();
        }

        /// <summary>
        /// differs from InnerText in that it returns null instead of an empty string if the contents of the element
        /// are marked xsi:nil="true"
        /// </summary>
        public static string GetNullableValue(this XmlNode element)
        {
            // Looks the attribute up by its literal qualified name "xsi:nil", so it only matches
            // when that prefix is used, and only the exact text "true" counts as nil.
            if (element.Attributes["xsi:nil"] != null && element.Attributes["xsi:nil"].InnerText == "true")
                return null;

            return element.InnerText;
        }

        /// <summary>
        /// used to throw a nicer exception when a XElement has been validated against its schema but the schema does not
        /// indicate that it is required
        /// </summary>
        [Serializable]
        public class MissingElementException : Exception
        {
            /// <summary>
            /// The message is built before ElementName is set, so GetMessage must not depend on
            /// instance state.
            /// </summary>
            public MissingElementException(XElement parentElement, string elementName)
                : base(GetMessage(parentElement, elementName))
            {
                ElementName = elementName;
            }

            protected MissingElementException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }


            public string ElementName { get; private set; }
            private static string GetMessage(XElement parentElement, string name)
            {
                var message = string.Format("Missing element '{0}' below '{1}'", name, parentElement.Name);
                // The cast always succeeds for an XElement; line info is present only when the
                // tree was loaded with line info enabled, otherwise the position part is left out.
                var info = (IXmlLineInfo)parentElement;
                if (info != null && info.HasLineInfo())
                    message += string.Format(" at line {0}, position {1}", info.LineNumber, info.LinePosition);

                return message;
            }
        }

        /// <summary>
        /// helper method to turn returning null into an exception
        /// </summary>
        public static XElement GetRequiredElement(this XElement parentElement, string name)
        {
            return GetElement(parentElement, name, true);
        }

        /// <summary>
        /// this get value method returns null if the value was not found instead of throwing an exception
        /// </summary>
        public static string GetOptionalElementValue(this XElement parentElement, string name)
        {
            return GetOptionalElementValue(parentElement, name, null);
        }

        /// <summary>
        /// this get value method returns the default value if the value was not found instead of throwing an exception
        /// </summary>
        public static string GetOptionalElementValue(this XElement parentElement, string name, string defaultValue)
        {
            XElement element = parentElement.GetOptionalElement(name);
            if (element != null)
            {
                return element.ValueTrimmed();
            }
            return defaultValue;
        }
        /// <summary>
        /// helper method returning null instead of throwing an exception when the element is missing
        /// </summary>
        public static XElement GetOptionalElement(this XElement parentElement, string name)
        {
            return GetElement(parentElement, name, false);
        }

        /// <summary>
        /// When several children share the name, the first in document order wins and no error is
        /// raised.
        /// </summary>
        private static XElement GetElement(XElement parentElement, string name, bool required)
        {
            List<XElement> list = parentElement.Elements(name).ToList();
            if (list.Count == 0)
            {
                if (required)
                    throw new MissingElementException(parentElement, name);

                return null;
            }
            return list[0];
        }

        /// <summary>
        /// create or update an xml node with the specified XPath expression
        /// 
        /// Only supports simple XPath expressions, those that resolve to a single
        /// element or an attribute but no choices
        /// 
        /// Most notably XPath is used to create nodes.
        /// </summary>
        public static void SetXPath(this XmlDocument doc, string xpath, string value)
        {
            if (doc is null) throw new ArgumentNullException("doc");
            if (string.IsNullOrEmpty(xpath)) throw new ArgumentNullException("xpath");

            XmlNodeList nodes = doc.SelectNodes(xpath);
            // The value is set only when the path matches at most one node; with no match the path
            // is built first.
            if (nodes.Count > 1) throw new ApplicationException("Xpath '" + xpath + "' was found multiple times!");
            if (nodes.Count == 0)
                CreateXPath(doc, xpath).InnerText = value;
            else
                nodes[0].InnerText = value;
        }

        /// <summary>
        /// Create an XML path of elements following an XPath expression
        /// </summary>
        public static XmlNode CreateXPath(this XmlDocument doc, string xpath)
        {
            // Only absolute, step-by-step paths are handled: each '/' segment is resolved from the
            // current node and, when missing, created as an element, an "@attr" attribute or an
            // element with one [@name='value'] predicate.
            if (string.IsNullOrEmpty(xpath)) throw new ArgumentNullException("xpath");
            if (xpath[0] != '/') throw new ArgumentException("XPath expression must begin with a slash", "xpath");

            XmlNode node = doc;
            // Example: "/a/b[@k='1']/@c" splits into "a", "b[@k='1']" and "@c".
            string[] elems = xpath.Substring(1).Split('/');
            for (int i = 0; i < elems.Length; i++)
            {
                XmlNodeList foundNodes = node.SelectNodes(elems[i]);
                // An existing single match is reused, so only the missing tail of the path gets
                // created.
                if (foundNodes.Count == 1)
                {
                    node = foundNodes[0];
                    continue;
                }
                if (foundNodes.Count > 1) throw new ApplicationException("Xpath '" + xpath + "' was found multiple times!");
                if (elems[i].StartsWith("@"))
                {
                    // Made through doc for any node type, so the attribute always belongs to this
                    // document.
                    XmlAttribute attr = doc.CreateAttribute(elems[i].Substring(1));
                    node.Attributes.Append(attr);
                    node = attr;
                }
                else
                {
                    string nodeName;
                    string parse = null;
                    if (elems[i].Contains("["))
                    {
                        elems[i].SplitOnce("[", out nodeName, out parse);
                        if (!parse.EndsWith("]")) throw new ApplicationException("Unsupported XPath (missing ]): " + elems[i]);
                        parse = parse.Substring(0, parse.Length - 1);
                    }
                    else nodeName = elems[i];

                    var newChild = doc.CreateElement(nodeName);
                    node.AppendChild(newChild);
                    node = newChild;

                    if (parse != null)
                    { // e.g. [@bla='5'] attribute must exist and have specified value
                        if (!parse.StartsWith("@")) throw new ApplicationException("Unsupported XPath attrib (missing @): " + elems[i]);
                        string attrName, attrVal;
                        // "@bla='5'" with the '@' removed splits into attrName "bla" and attrVal
                        // "5'"; the closing quote is cut off next.
                        parse.Substring(1).SplitOnce("='", out attrName, out attrVal);
                        if (string.IsNullOrEmpty(attrVal) || !attrVal.EndsWith("'")) throw new ApplicationException("Unsupported XPath attrib: " + elems[i]);
                        attrVal = attrVal.Substring(0, attrVal.Length - 1);
                        var attr = doc.CreateAttribute(attrName);
                        attr.Value = attrVal;
                        node.Attributes.Append(attr);
                    }
                }
            }
            return node;
        }

        /// <summary>
        /// part2 is null when the separator is missing, so callers must check it before use.
        /// </summary>
        private static void SplitOnce(this string value, string separator, out string part1, out string part2)
        {
            if (value is null)
            {
                part1 = "";
                part2 = null;
                return;
            }
            int pos = value.IndexOf(separator);
            if (pos < 0)
            {
                part1 = value;
                part2 = null;
                return;
            }
            part1 = value.Substring(0, pos);
            part2 = value.Substring(pos + separator.Length);
        }

        /// <summary>
        /// Combines every file in the folder, subdirectories excluded, into one file whose root is
        /// named rootElement; an empty folder writes nothing.
        /// </summary>
        public static void MergeXmlFolder(string sourceDirectory, string destinationPath, List<string> mergeElements, string rootElement, bool distinct)
        {
            List<string> files = Directory.GetFiles(sourceDirectory).ToList();
            if (files.Count == 0)
                return;

            var mergedExports = MergeFileElements(files, mergeElements, rootElement);
            // XStreamingElement reads the files lazily while Save writes, so each input file stays
            // open only while its elements are copied out.
            var element = distinct ?
                new XStreamingElement(rootElement, mergedExports.Distinct(new XElementValueEqualityComparer())) :
                new XStreamingElement(rootElement, mergedExports);
            element.Save(destinationPath, SaveOptions.OmitDuplicateNamespaces);
        }

        private static IEnumerable<XElement> MergeFileElements(IEnumerable<string> mergeFiles, List<string> mergeElementNames, string rootElement)
        {
            var fileIndex = 1;
            foreach (var mergeFile in mergeFiles)
            {
                using (XmlReader reader = XmlReader.Create(mergeFile))
                {
                    reader.ReadStartElement(rootElement);
                    do
                    {
                        // From the first file every top-level element is copied; later files
                        // contribute only elements named in mergeElementNames.
                        if (reader.NodeType == XmlNodeType.Element
                            && (mergeElementNames.Contains(reader.Name) || fileIndex == 1))
                        {
                            // ReadFrom leaves the reader on the node after the element, so the
                            // loop must not call Read again on this branch.
                            if (XNode.ReadFrom(reader) is XElement el) yield return el;
                        }
                        else reader.Read();

                    } while (!reader.EOF);
                    reader.Close();
                }
                fileIndex++;
            }
        }

        /// <summary>
        /// Used to distinguish XElements
        /// </summary>
        public class XElementValueEqualityComparer : IEqualityComparer<XElement>
        {
            /// <summary>
            /// Equality compares the full serialized markup, so attribute order and namespace
            /// declarations count toward a match.
            /// </summary>
            public bool Equals(XElement x, XElement y)
            {
                return x.ToString().Equals(y.ToString());
            }

            public int GetHashCode(XElement x)
            {
                return x.ToString().GetHashCode();
            }
        }

        public static IEnumerable<XmlElement> SelectElements(this XmlNode xmlNode, string xPath) => xmlNode.SelectNodes(xPath)
            .OfType<XmlElement>();
        public static IEnumerable<XmlElement> SelectElements(this XmlNode xmlNode, string xPath, XmlNamespaceManager nsmgr) => xmlNode.SelectNodes(xPath, nsmgr)
            .OfType<XmlElement>();
        public static XmlElement SelectSingleElement(this XmlNode xmlNode, string xPath) => xmlNode.SelectElements(xPath)
            .FirstOrDefault();
        public static XmlElement SelectSingleElement(this XmlNode xmlNode, string xPath, XmlNamespaceManager nsmgr) => xmlNode.SelectElements(xPath, nsmgr)
            .FirstOrDefault();
    }
}
