/*
 * Maps one DataField element of a party dialog. IsVisible and IsEditable stay raw text, and for
 * Private dialogs empty ones inherit their section's value.
 */
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.PartyProperties.Parsing
{

    public class PartyDialogDataFieldDefinition
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }
        
        [XmlAttribute("IsCustom")]
        public bool IsCustom { get; set; }
        
        [XmlAttribute("IsVisible")]
        public string IsVisible { get; set; }
        
        [XmlAttribute("IsEditable")]
        public string IsEditable { get; set; }
    }
}
