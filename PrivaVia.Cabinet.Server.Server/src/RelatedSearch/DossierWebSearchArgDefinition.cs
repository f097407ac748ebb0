/*
 * XML DossierArg element naming one dossier property via its attribute.
 */
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public class DossierWebSearchArgDefinition
    {
        [XmlAttribute("DossierProperty")] 
        public string DossierProperty { get; set; }
    }
}
