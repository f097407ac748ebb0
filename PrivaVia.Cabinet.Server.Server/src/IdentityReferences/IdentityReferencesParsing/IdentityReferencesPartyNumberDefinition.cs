/*
 * Identity reference definition carrying an optional party number.
 */
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing
{
    public class IdentityReferencesPartyNumberDefinition : IdentityReferenceDefinition
    {
        /// <summary>
        /// Null when the PartyNumber element is absent during deserialization.
        /// </summary>
        [XmlElement("PartyNumber")]
        public int? PartyNumber { get; set; }
    }
}
