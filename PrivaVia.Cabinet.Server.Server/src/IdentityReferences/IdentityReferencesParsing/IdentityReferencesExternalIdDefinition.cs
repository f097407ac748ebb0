/*
 * Reference entry whose Abbreviation child element is read into ExternalId, so the XML and
 * property names differ.
 */
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing
{
    public class IdentityReferencesExternalIdDefinition : IdentityReferenceDefinition
    {
        [XmlElement("Abbreviation")]
        public string ExternalId { get; set; }

    }
}
