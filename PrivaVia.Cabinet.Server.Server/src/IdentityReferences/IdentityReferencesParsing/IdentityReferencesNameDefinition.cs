/*
 * Reference entry that carries a Name child element. The explicit empty constructor provides the
 * parameterless constructor that XmlSerializer requires.
 */
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing
{
    public class IdentityReferencesNameDefinition : IdentityReferenceDefinition
    {
        [XmlElement("Name")]
        public string Name { get; set; }

        public IdentityReferencesNameDefinition()
        {
        }
    }
}
