/*
 * Maps a Section element of a party dialog tab. It holds the title, info text, raw IsVisible and
 * IsEditable expressions, and the DataField entries nested inside a DataFields wrapper element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.PartyProperties.Parsing
{

    public class PartyDialogSectionDefinition
    {
        [XmlAttribute("Title")]
        public string Title { get; set; }

        [XmlAttribute("InfoButtonMessage")]
        public string InfoButtonMessage { get; set; }

        [XmlAttribute("IsVisible")]
        public string IsVisible { get; set; }

        [XmlAttribute("IsEditable")]
        public string IsEditable { get; set; }

        [XmlArray("DataFields")]
        [XmlArrayItem("DataField")]
        public List<PartyDialogDataFieldDefinition> DataFields { get; set; }
    }
}
