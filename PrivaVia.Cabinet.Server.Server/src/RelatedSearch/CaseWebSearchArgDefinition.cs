/*
 * XML CaseArg element naming one case property via its attribute.
 */
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public class CaseWebSearchArgDefinition
    {
        [XmlAttribute("CaseProperty")] 
        public string CaseProperty { get; set; }
    }
}
