/*
 * PartyIdentifierDefinition maps the PartyIdentifier attribute onto TextParameter;
 * ToSearchDefinition fills args.To through inherited party logic.
 */
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public class PartyIdentifierDefinition
    {
        [XmlAttribute("PartyIdentifier")]
        public string TextParameter { get; set; }
    }

    public class ToSearchDefinition : PartySearchBaseDefinition
    {
        public override List<F2DossierSearchArguments.PersonOrUnit> searchConditionList(F2DossierSearchArguments args)
        {
            return args.To;
        }

        /// <summary>
        /// Left empty: To conditions set no type-search scope.
        /// </summary>
        public override void setTypesSearch(F2DossierSearchArguments args, BaseDocumentTypesSearch typesSearch)
        {
        }
    }
}
