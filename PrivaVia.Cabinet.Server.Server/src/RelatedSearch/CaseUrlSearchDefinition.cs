/*
 * XML-bound URL template for a case web search: a Mask attribute plus a CaseArgs list of CaseArg
 * elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public class CaseUrlSearchDefinition
    {
        [XmlAttribute("Mask")]
        public string Mask { get; set; }

        [XmlArray("CaseArgs"), XmlArrayItem("CaseArg")]
        public List<CaseWebSearchArgDefinition> CaseArgs { get; set; }
    }
}
