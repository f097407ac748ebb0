/*
 * Identity reference definition carrying a title key, serialized as the TitleKey XML element.
 */
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing
{
    public class IdentityReferencesStringDefinition : IdentityReferenceDefinition
    {
        [XmlElement("TitleKey")]
        public string TitleKey { get; set; }
    }
}
