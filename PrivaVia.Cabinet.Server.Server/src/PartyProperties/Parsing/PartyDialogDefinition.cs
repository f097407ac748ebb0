/*
 * Maps one PartyDialog element: its Key, which must name a PartyPropertiesType, and its Tab
 * children.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.PartyProperties.Parsing
{

    public class PartyDialogDefinition
    {
        [XmlAttribute("Key")]
        public string Key { get; set; }

        [XmlElement("Tab")]
        public List<PartyDialogTabDefinition> Tabs { get; set; }
    }
}
