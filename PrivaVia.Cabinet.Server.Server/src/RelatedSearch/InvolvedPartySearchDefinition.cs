/*
 * Binds a party-scope search to the involved-parties slots of the dossier search arguments.
 * Conditions come from InvolvedParties, and setTypesSearch writes both the document type filter
 * and the junction operator. That operator comes from the XML SearchLogic attribute and decides
 * whether the involved parties are combined with AND or OR.
 */
using System;
using System.Collections.Generic;
using PrivaVia.F2;
using PrivaVia.F2.UIRules;
using PrivaVia.Product.F2.Common;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public class InvolvedPartySearchDefinition : PartyScopeBaseDefinition
    {
        [XmlAttribute("SearchLogic")]
        public RelatedSearchLogic SearchLogic { get; set; }

        public override List<F2DossierSearchArguments.PersonOrUnit> searchConditionList(F2DossierSearchArguments args)
        {
            return args.InvolvedParties;
        }

        public override void setTypesSearch(F2DossierSearchArguments args, BaseDocumentTypesSearch typesSearch)
        {
            args.InvolvedPartiesType = typesSearch;
            args.InvolvedPartiesLogicAnd = GetSearchArgumentJunctionOperator(SearchLogic);
        }

        private static SearchArgumentJunctionOperator GetSearchArgumentJunctionOperator(RelatedSearchLogic searchLogic)
        {
            switch (searchLogic)
            {
                case RelatedSearchLogic.OR:
                    return SearchArgumentJunctionOperator.OR();
                case RelatedSearchLogic.AND:
                    return SearchArgumentJunctionOperator.AND();
                // Any value other than OR or AND throws InvalidOperationException while
                // setTypesSearch runs, so the type filter has already been written to args by
                // then.
                default:
                    throw new InvalidOperationException($@"Unknown {nameof(SearchLogic)} value: {searchLogic}");
            }
        }
    }
}
