/*
 * XML-bound URL template for a dossier web search: a Mask attribute plus a DossierArgs list of
 * DossierArg elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public class DossierUrlSearchDefinition
    {
        [XmlAttribute("Mask")]
        public string Mask { get; set; }

        [XmlArray("DossierArgs"), XmlArrayItem("DossierArg")]
        public List<DossierWebSearchArgDefinition> DossierArgs { get; set; }
    }
}
