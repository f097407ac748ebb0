using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Product.F2.Common.IdentityReferences;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    /// <summary>
    /// Journal plan identity references enhanced with auto complete functionality
    /// </summary>
    [Relation("IdentityReferenceJournalPlan", BaseTypeRelationColumn = "IdentityReferenceAbbreviationId")]
    public class IdentityReferenceJournalPlan : IdentityReferenceExternalId
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public IdentityReferenceJournalPlan() : base() { }

        /// <summary>
        /// Constructor initializing only public members
        /// </summary>
        /// <param name="args">Relevant create args</param>
        public IdentityReferenceJournalPlan(CreateOrUpdateExternalIdIdentityReferenceArgs args) : base(args) { }

        /// <summary>
        /// Convert IdentityReferenceJournalPlan to IdentityReferenceJournalPlanDTO
        /// </summary>
        public override IdentityReferenceDTO ToDTO()
        {
            // The DTO type decides which concrete reference kind the client sees, so each subclass
            // creates its own DTO before the shared fields are filled in.
            var dto = new IdentityReferenceJournalPlanDTO();
            PopulateDTO(dto);
            return dto;
        }

        /// <summary>
        /// Adds this identity refetrence to the list of references in the supplied identity references definition file
        /// </summary>
        /// <param name="idRefsDef">The identity references definition</param>
        public override void AddToDefinition(IdentityReferencesDefinition idRefsDef)
        {
            // Journal plans go into their own list in the definition, keyed by reference text plus
            // external id, so a definition written out and read back keeps both values.
            idRefsDef.JournalPlans.Add(new IdentityReferencesExternalIdDefinition() { Reference = Reference, ExternalId = ExternalId });
        }

        /// <summary>
        /// Returns instance of the specific fetcher for this identity reference
        /// </summary>
        /// <returns> Returns instance of the specific fetcher for this identity reference</returns>
        public override IIdentityReferenceFetcher GetIdentityReferenceFetcher() => new IdentityReferenceJournalPlanFetcher();

        /// <summary>
        /// The type test comes before the base comparison, so a keyword with the same reference and
        /// external id never counts as equal to a journal plan.
        /// </summary>
        public override bool IsEqual(IdentityReference idRef)
        {
            if (!(idRef is IdentityReferenceJournalPlan item))
                return false;

            return base.IsEqual(idRef);
        }
    }

    /// <summary>
    /// Fetches extra information for journal plan identity references for use in the IdentityReferenceFetcherTask
    /// </summary>
    public class IdentityReferenceJournalPlanFetcher : IIdentityReferenceFetcher
    {
        /// <summary>
        /// Fetches the enum value associated with given external id and 
        /// assigns it to the supplied identity reference
        /// </summary>
        /// <param name="reference">The reference to fetch</param>
        /// <param name="uinf">UserInfo</param>
        public void FetchIdentityReference(IdentityReferenceDTO reference, EsdhUserInfo uinf)
        {
            // Other DTO types are ignored without error, so the fetcher can be called on a mixed
            // list of references.
            if (!(reference is IdentityReferenceJournalPlanDTO idRef))
                return;
            var searchArgs = new EnumSearchArguments
            {
                TypeId = AutoCompleterEnumTypeId.JournalPlan.ToString(),
                ExternalId = idRef.ExternalId
            };

            var handler = new EnumTypeItemsHandler();
            // Only one result is requested, ordered by rank and then title; if several order types
            // share the external id, the top-ranked one wins. If none match, Item is set to null.
            var orderTypes = handler.SearchOrderByRankThenTitle(searchArgs, 1);

            idRef.Item = orderTypes.FirstOrDefault();
        }
    }
}
