/*
 * Serialises one value or a list into an Items/Item XML string and reads attribute values back
 * from that shape. Values whose exact type is in the mapping table become an Item with one
 * attribute per non-null mapped property; any other value becomes an Item with a Value attribute,
 * or Undefined="True" for the marker string. The XmlDocument passed in only creates the nodes,
 * which are never attached to it; only the resulting markup is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common.ProgressCodes;
using PrivaVia.Utility;
using System.Xml;

namespace PrivaVia.Product.F2.Common
{
    public static class XmlDataSerializer
    {
        /// <summary>
        /// Built on first access to ObjectMapping and reused afterwards.
        /// </summary>
        private static Dictionary<Type, List<MappingObject>> _objectMapping;
        /// <summary>
        /// Key is the property name read from the object; Value is the XML attribute name it is
        /// written under.
        /// </summary>
        private class MappingObject
        {
            public string Key { get; private set; }
            public string Value { get; private set; }

            public MappingObject(string key, string value)
            {
                Key = key;
                Value = value;
            }
        }
        private static XmlNode GetXmlNodeForComplexObject(object data, List<MappingObject> properties, XmlDocument xdoc)
        {
            var node = xdoc.CreateElement("Item");
            foreach (var prop in properties)
            {
                // Null property values produce no attribute, so absent data and null data
                // serialise the same way.
                var value = ReflectionHelper.ReadValue(prop.Key, data);
                if (value != null)
                {
                    var atr = xdoc.CreateAttribute(prop.Value);
                    atr.Value = value.ToString();
                    node.Attributes.Append(atr);
                }
            }
            return node;
        }
        private static XmlElement GetXmlNodeForSimpleProperty(object data, XmlDocument xdoc)
        {
            var node = xdoc.CreateElement("Item");
            // The string "#Undefined" is a marker and is written as Undefined="True" with no Value
            // attribute.
            if (data is string && (string)data == "#Undefined")
            {
                var undefinedAtr = xdoc.CreateAttribute("Undefined");
                undefinedAtr.Value = "True";
                node.Attributes.Append(undefinedAtr);
            }
            else
            {
                var atr = xdoc.CreateAttribute("Value");
                // DateTime uses the sortable yyyy-MM-ddTHH:mm:ss pattern so the text is
                // culture-independent.
                if (data is DateTime) //Ensure valid datetime
                    atr.Value = ((DateTime)data).ToString("s");
                else
                    atr.Value = data.ToString();
                node.Attributes.Append(atr);
            }
            return node;
        }
        private static Dictionary<Type, List<MappingObject>> ObjectMapping
        {
            get
            {
                if (_objectMapping == null)
                {
                    _objectMapping = new Dictionary<Type, List<MappingObject>>();
                    _objectMapping.Add(typeof(EnumTypeItem), new List<MappingObject> {
                        new MappingObject("Id", "Id"),
                        new MappingObject("Title", "Title"),
                        new MappingObject("undefined", "Undefined"),
                    });
                    _objectMapping.Add(typeof(F2DossierSearchArguments.PersonOrUnit), new List<MappingObject> {
                        new MappingObject("docId", "Id"),
                        new MappingObject("undefined", "Undefined"),
                    });
                    _objectMapping.Add(typeof(F2DossierSearchArguments.ResponsibleUnitOrMyUnit), new List<MappingObject> {
                        new MappingObject("responsibleUnitId", "Id"),
                        new MappingObject("undefined", "Undefined"),
                    });
                    _objectMapping.Add(typeof(ProgressCode), new List<MappingObject> {
                        new MappingObject("Id", "Id"),
                        new MappingObject("Undefined", "Undefined"),
                    });
                }
                return _objectMapping;
            }
        }

        private static XmlNode GetXmlNode(object data, XmlDocument xdoc)
        {
            // Lookup uses the exact runtime type, so a subclass of a mapped type goes through the
            // simple-value path; null data throws here on GetType.
            if (!ObjectMapping.ContainsKey(data.GetType()))
            {
                return GetXmlNodeForSimpleProperty(data, xdoc);
            }
            else
            {
                var rules = ObjectMapping[data.GetType()];
                return GetXmlNodeForComplexObject(data, rules, xdoc);
            }
        }
        /// <summary>
        /// Wraps one value in an Items root and returns its markup.
        /// </summary>
        public static string GetXml(object data, XmlDocument xdoc)
        {
            var rootNode = xdoc.CreateElement("Items");

            rootNode.AppendChild(GetXmlNode(data, xdoc));

            return rootNode.OuterXml;
        }
        public static string GetXml(List<object> list, XmlDocument xdoc)
        {
            // An empty list is rejected instead of producing an empty Items element.
            if (list.Count == 0) throw new ArgumentException("Emply list not valid");

            var rootNode = xdoc.CreateElement("Items");

            foreach (var el in list)
            {
                rootNode.AppendChild(GetXmlNode(el, xdoc));
            }
            var outer = rootNode.OuterXml;
            return outer;
        }
        public class WhereValues
        {
            public bool Undefined { get; set; }
            public List<string> Values { get; set; }
        }

        /// <summary>
        /// Returns the keypart attribute from every Item not marked undefined, and flags Undefined
        /// when any Item carries Undefined="True". For example, &lt;Items&gt;&lt;Item
        /// Id="5"/&gt;&lt;Item Undefined="True"/&gt;&lt;/Items&gt; with keypart "Id" yields Values
        /// ["5"] and Undefined true. keypart is pasted into the XPath, so it must be a plain
        /// attribute name.
        /// </summary>
        public static WhereValues FromXml(string xml, string keypart)
        {
            var path = "/Items/Item[@" + keypart + " and not (@Undefined='True')]" + "/@" + keypart;
            var pathUndefined = "/Items/Item[@Undefined='True']";

            var res = new WhereValues();

            var doc = new XmlDocument();
            doc.LoadXml(xml);

            var values = new List<string>();

            var root = doc.DocumentElement;

            if (root.SelectSingleNode(pathUndefined) != null)
                res.Undefined = true;

            foreach (XmlNode node in root.SelectNodes(path))
            {
                // The selected nodes are attributes, whose Value holds the text.
                values.Add(node.Value ?? node.InnerText);
            }
            res.Values = values;
            return res;
        }
    }
}
