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
    /// Keyword identity references enhanced with autocomplete functionality
    /// </summary>
    [Relation("IdentityReferenceKeyword", BaseTypeRelationColumn = "IdentityReferenceAbbreviationId")]
    public class IdentityReferenceKeyword : IdentityReferenceExternalId
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public IdentityReferenceKeyword() : base() { }

        /// <summary>
        /// Constructor initializing only public members
        /// </summary>
        /// <param name="args">Relevant create args</param>
        public IdentityReferenceKeyword(CreateOrUpdateExternalIdIdentityReferenceArgs args) : base(args) { }

        /// <summary>
        /// Convert IdentityReferenceKeyword to IdentityReferenceKeywordDTO
        /// </summary>
        public override IdentityReferenceDTO ToDTO()
        {
            // Creates the keyword-specific DTO so the client can tell this kind apart from other
            // external-id references with the same fields.
            var dto = new IdentityReferenceKeywordDTO();
            PopulateDTO(dto);
            return dto;
        }

        /// <summary>
        /// Adds this identity refetrence to the list of references in the supplied identity references definition file
        /// </summary>
        /// <param name="idRefsDef">The identity references definition</param>
        public override void AddToDefinition(IdentityReferencesDefinition idRefsDef)
        {
            // Keywords are written to their own list in the definition, separate from journal
            // plans, even though both use the external-id entry type.
            idRefsDef.Keywords.Add(new IdentityReferencesExternalIdDefinition() { Reference = Reference, ExternalId = ExternalId });
        }

        /// <summary>
        /// Returns instance of the specific fetcher for this identity reference
        /// </summary>
        /// <returns> Returns instance of the specific fetcher for this identity reference</returns>
        public override IIdentityReferenceFetcher GetIdentityReferenceFetcher() => new IdentityReferenceKeywordFetcher();

        /// <summary>
        /// Requires the exact keyword type first, so equal base fields on a different reference
        /// kind still compare as unequal.
        /// </summary>
        public override bool IsEqual(IdentityReference idRef)
        {
            if (!(idRef is IdentityReferenceKeyword item))
                return false;

            return base.IsEqual(idRef);
        }
    }

    /// <summary>
    /// Fetches extra information for identity reference keywords for use in the IdentityReferenceFetcherTask
    /// </summary>
    public class IdentityReferenceKeywordFetcher : IIdentityReferenceFetcher
    {
        /// <summary>
        /// Fetches the enum value associated with given external id and 
        /// assigns it to the supplied identity reference
        /// </summary>
        /// <param name="reference">The reference to fetch</param>
        /// <param name="uinf">UserInfo</param>
        public void FetchIdentityReference(IdentityReferenceDTO reference, EsdhUserInfo uinf)
        {
            // Any other DTO type is skipped quietly, so only keyword references get an enum item
            // attached.
            if (!(reference is IdentityReferenceKeywordDTO idRef))
                return;
            var searchArgs = new EnumSearchArguments
            {
                TypeId = AutoCompleterEnumTypeId.KeyWord.ToString(),
                ExternalId = idRef.ExternalId
            };

            var handler = new EnumTypeItemsHandler();
            // Searches the keyword enum type with a limit of one; the top item by rank, then
            // title, is attached, or null when nothing matches.
            var keywords = handler.SearchOrderByRankThenTitle(searchArgs, 1);

            idRef.Item = keywords.FirstOrDefault();
        }
    }
}
