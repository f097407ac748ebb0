/*
 * From and Responsible party conditions. Each names the argument list that the inherited party
 * logic fills; Responsible also rejects external parties and sets ResponsibleTypeSearch from its
 * scope, while From applies no type search.
 */
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public class FromSearchDefinition : PartySearchBaseDefinition
    {
        public override List<F2DossierSearchArguments.PersonOrUnit> searchConditionList(F2DossierSearchArguments args)
        {
            return args.From;
        }

        public override void setTypesSearch(F2DossierSearchArguments args, BaseDocumentTypesSearch typesSearch)
        {
        }
    }

/// <summary>
    /// Responsible search
    /// </summary>
    public class ResponsibleSearchDefinition : PartyScopeBaseDefinition
    {
        /// <summary>
        /// Registry parties pass through this check before being added, so external parties are
        /// never added as responsibles.
        /// </summary>
        public override bool isValidParty(EsdhParty party)
        {
            return !party.IsExternal;
        }

        public override List<F2DossierSearchArguments.PersonOrUnit> searchConditionList(F2DossierSearchArguments args)
        {
            return args.Responsibles;
        }

        public override void setTypesSearch(F2DossierSearchArguments args, BaseDocumentTypesSearch typesSearch)
        {
            args.ResponsibleTypeSearch = typesSearch;
        }
    }
}
