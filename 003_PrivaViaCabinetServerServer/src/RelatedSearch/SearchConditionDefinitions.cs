using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public class FromSearchDefinition : PartySearchBaseDefinition
    {
        public override List<F2DossierSearchArguments.PersonOrUnit> searchConditionList(F2DossierSearchArguments args)
        {
            return args.From;
        }

        /// <summary>
        /// From has no type search setting to apply.
        /// </summary>
        public override void setTypesSearch(F2DossierSearchArguments args, BaseDocumentTypesSearch typesSearch)
        {
        }
    }

    /// <summary>
    /// All parties search
    /// </summary>
    public class AllPartySearchDefinition : PartySearchBaseDefinition
    {
        public override void setTypesSearch(F2DossierSearchArguments args, BaseDocumentTypesSearch typesSearch)
        {
            // Only PartyScopeBaseDefinition calls setTypesSearch; as a PartySearchBaseDefinition
            // this override is not reached from AddCondition.
            args.AllPartiesTypeSearch = typesSearch;
        }

        public override List<F2DossierSearchArguments.PersonOrUnit> searchConditionList(F2DossierSearchArguments args)
        {
            return args.AllParties;
        }
    }

    /// <summary>
    /// Responsible search
    /// </summary>
    public class ResponsibleSearchDefinition : PartyScopeBaseDefinition
    {
        public override bool isValidParty(EsdhParty party)
        {
            // Restricts registry parties to internal ones; external parties are skipped and logged
            // by the caller.
            return !party.IsExternal;
        }

        public override List<F2DossierSearchArguments.PersonOrUnit> searchConditionList(F2DossierSearchArguments args)
        {
            return args.Responsibles;
        }

        public override void setTypesSearch(F2DossierSearchArguments args, BaseDocumentTypesSearch typesSearch)
        {
            // Set from Scope after any filter is added, through
            // PartyScopeBaseDefinition.AddCondition.
            args.ResponsibleTypeSearch = typesSearch;
        }
    }

    /// <summary>
    /// Involved search
    /// </summary>
    public class InvolvedPartySearchDefinition : PartySearchBaseDefinition
    {
        public override void setTypesSearch(F2DossierSearchArguments args, BaseDocumentTypesSearch typesSearch)
        {
            // Not called from AddCondition, since this class does not derive from
            // PartyScopeBaseDefinition.
            args.InvolvedTypeSearch = typesSearch;
        }

        public override List<F2DossierSearchArguments.PersonOrUnit> searchConditionList(F2DossierSearchArguments args)
        {
            return args.Involved;
        }
    }
}
