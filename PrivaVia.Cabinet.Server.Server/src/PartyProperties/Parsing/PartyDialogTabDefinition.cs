/*
 * Maps a Tab element of a party dialog. Its display flags are read as booleans,
 * IsPartyPictureEditable and IsVisible are kept as raw text, and Section children sit directly
 * under the Tab without a wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.PartyProperties.Parsing
{

    public class PartyDialogTabDefinition
    {
        [XmlAttribute("Title")]
        public string Title { get; set; }

        [XmlAttribute("IsSocialSecurityNumberDetailsTab")]
        public bool IsSocialSecurityNumberDetailsTab { get; set; }

        [XmlAttribute("ShowPartyPicture")]
        public bool ShowPartyPicture { get; set; }

        [XmlAttribute("IsPartyPictureEditable")]
        public string IsPartyPictureEditable { get; set; }

        [XmlAttribute("IsVisible")]
        public string IsVisible { get; set; }

        [XmlElement("Section")]
        public List<PartyDialogSectionDefinition> Sections { get; set; }
    }
}
