/*
 * Base XML shape for one reference entry. Its Reference attribute names the entry, and subclasses
 * add child elements.
 */
using System.Xml;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing
{
    public class IdentityReferenceDefinition
    {

        [XmlAttribute("Reference")]
        public string Reference { get; set; }


    }
}
