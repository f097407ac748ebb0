/*
 * A set type that names its enumeration type through the XML Type attribute.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement.Fields
{
    public class SetTypeDefinition : InfoTypeDefinition
    {
        [XmlAttribute("Type")]
        public string EnumType { get; set; }
    }
}
