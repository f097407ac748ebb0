/*
 * Root of a party dialogs config file: a PartyDialogs element in the mapping namespace holding
 * repeated PartyDialog entries.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.PartyProperties.Parsing
{
    [XmlRoot(Namespace = PartyDialogsParserConstants.MappingSchemaNamespace, ElementName = "PartyDialogs")]
    public class PartyDialogsDefinition
    {
        [XmlElement("PartyDialog")]
        public List<PartyDialogDefinition> PartyDialogs { get; set; }
    }

}
