/*
 * Binds a party-scope search to the all-involved-parties slots of the dossier search arguments:
 * conditions come from AllInvolvedParties and the document type filter goes to
 * AllInvolvedPartiesType.
 */
using System.Collections.Generic;
using PrivaVia.F2;
using PrivaVia.F2.UIRules;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public class AllPartySearchDefinition : PartyScopeBaseDefinition
    {
        public override List<F2DossierSearchArguments.PersonOrUnit> searchConditionList(F2DossierSearchArguments args)
        {
            return args.AllInvolvedParties;
        }

        public override void setTypesSearch(F2DossierSearchArguments args, BaseDocumentTypesSearch typesSearch)
        {
            args.AllInvolvedPartiesType = typesSearch;
        }
    }
}
