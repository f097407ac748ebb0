/*
 * A named condition string read from XML attributes and found by Key in the parser's condition
 * lookup.
 */
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.ManagementCabinet.ManagementCabinetParsing
{
    public class ConditionDefinition : IHaveKey
    {
        [XmlAttribute("Key")]
        public string Key { get; set; }
        [XmlAttribute("Condition")]
        public string Condition { get; set; }
    }
}
