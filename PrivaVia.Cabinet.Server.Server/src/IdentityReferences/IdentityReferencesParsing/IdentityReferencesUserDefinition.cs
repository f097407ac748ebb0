/*
 * Extends the party number definition with an optional unit party number, left null when the
 * UnitPartyNumber element is absent.
 */
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing
{
    public class IdentityReferencesUserDefinition : IdentityReferencesPartyNumberDefinition
    {
        [XmlElement("UnitPartyNumber")]
        public int? UnitPartyNumber { get; set; }
    }
}
