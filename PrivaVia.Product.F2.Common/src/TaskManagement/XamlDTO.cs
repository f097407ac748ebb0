/*
 * Holds XAML file details keyed by section. XamlFilesDTO stores them in a string-keyed
 * serializable dictionary and converts them to a XamlType-keyed dictionary. XamlTypeUtilities maps
 * the strings "Header" and "Body" to XamlType and converts keys back to strings.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class XamlFilesDTO
    {
        public XmlSerializableDictionaryWrapper<XamlDetails> XamlDetails { get; set; }

        public Dictionary<XamlType, XamlDetails> GetXamlDetailsDict()
        {
            return XamlTypeUtilities.XamlDictWrapperToDict(XamlDetails);
        }
    }
    

    public class XamlTypeUtilities
    {
        /// <summary>
        /// Matching is exact and case-sensitive, and any other string throws
        /// NotImplementedException.
        /// </summary>
        public static XamlType FromString(string str)
        {
            switch (str)
            {
                case "Header":
                    return XamlType.Header;
                case "Body":
                    return XamlType.Body;
                default:
                    throw new NotImplementedException($"The XamlType: '{str}' is not implemented");
            }
        }

        /// <summary>
        /// A single unrecognized key throws and aborts the whole conversion.
        /// </summary>
        public static Dictionary<XamlType, V> XamlDictWrapperToDict<V>(XmlSerializableDictionaryWrapper<V> wrapper)
        {
            var dict = new Dictionary<XamlType, V>();
            foreach (var item in wrapper.GetDictionary())
            {
                dict.Add(FromString(item.Key), item.Value);
            }
            return dict;
        }

        /// <summary>
        /// Keys become item.Key.ToString(). The indexer assignment overwrites any earlier entry
        /// whose key gives the same string.
        /// </summary>
        public static Dictionary<string, V> XamlDictToStringDict<V>(Dictionary<XamlType, V> dict)
        {
            var newDict = new Dictionary<string, V>();
            foreach (var item in dict)
            {
                newDict[item.Key.ToString()] = item.Value;
            }

            return newDict;
        }
    }

    public class XmlDBDetails
    {
        public string Md5 { get; set; }
        public string Content { get; set; }
    }
}
