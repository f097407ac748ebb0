/*
 * A keyed set of classifications read from a Classifications element; the parser's by-key and
 * default lookups choose among these sets through Key and IsDefault.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


namespace PrivaVia.Cabinet.Server.Server.ManagementCabinet.ManagementCabinetParsing
{
    public class ClassificationsDef : IHaveIsDefault, IHaveKey
    {
        [XmlAttribute("IsDefault")]
        public bool IsDefault { get; set; }
        [XmlAttribute("Key")]
        public string Key { get; set; }

        [XmlElement("Classification")]
        public List<PrivaVia.Product.F2.Common.ManagementCabinet.DTOs.ClassificationDef> Classifications { get; set; }
    }
}
