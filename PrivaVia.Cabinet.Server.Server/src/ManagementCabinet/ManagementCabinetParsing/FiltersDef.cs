/*
 * A keyed set of filters; the parser's serializer overrides choose each filter's subclass from its
 * element name, which is EQ, GT, LT or LIKE.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.ManagementCabinet.ManagementCabinetParsing
{
    public class FiltersDef : IHaveIsDefault, IHaveKey
    {
        [XmlAttribute("IsDefault")]
        public bool IsDefault { get; set; }

        [XmlAttribute("Key")]
        public string Key { get; set; }

        [XmlElement("Filter")]
        public List<FilterDef> Filters { get; set; }
    }
}
