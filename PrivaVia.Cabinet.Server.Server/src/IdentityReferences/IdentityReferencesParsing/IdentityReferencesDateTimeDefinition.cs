/*
 * Reference entry whose DateOffset child element is kept as raw text, with no parsing here.
 */
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing
{
    public class IdentityReferencesDateTimeDefinition : IdentityReferenceDefinition
    {
        [XmlElement("DateOffset")]
        public string DateOffset { get; set; }

    }
}
