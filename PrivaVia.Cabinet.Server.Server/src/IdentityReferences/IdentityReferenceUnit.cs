/*
 * Stores a unit identity reference that adds no fields to IdentityReferenceParty, and supplies the
 * fetcher that resolves its party. ToDTO returns a unit DTO filled only by PopulateDTO.
 * AddToDefinition writes the reference name and PartyNumber into UnitReferences.
 * GetIdentityReferenceFetcher returns a new IdentityReferenceUnitFetcher. That fetcher sets the
 * DTO's Party by searching for the party number among non-system organizations, with no parent
 * number, so a system organization's number will not be found by this lookup.
 */
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.IdentityReferences;
using static PrivaVia.Product.F2.Common.EsdhPartySearchArguments;
using Newtonsoft.Json;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    [Relation("IdentityReferenceUnit", BaseTypeRelationColumn = "IdentityReferencePartyId")]
    public class IdentityReferenceUnit : IdentityReferenceParty
    {
        public IdentityReferenceUnit() : base()
        {

        }

        public IdentityReferenceUnit(CreateOrUpdatePartyIdentityReferenceArgs args) : base(args)
        {
        }

        public override IdentityReferenceDTO ToDTO()
        {
            IdentityReferenceUnitDTO result = new IdentityReferenceUnitDTO();
            PopulateDTO(result);

            return result;
        }

        public override void AddToDefinition(IdentityReferencesDefinition idRefsDef)
        {
            // UnitReferences must be non-null, so the definition has to be built with its key
            // constructor.
            idRefsDef.UnitReferences.Add(new IdentityReferencesPartyNumberDefinition
            {
                Reference = Reference,
                PartyNumber = PartyNumber,
            });
        }

        public override IIdentityReferenceFetcher GetIdentityReferenceFetcher()
        {
            return new IdentityReferenceUnitFetcher();
        }

        public override bool IsEqual(IdentityReference idRef)
        {
            // The type test keeps team or user references with identical base fields from counting
            // as equal.
            return idRef is IdentityReferenceUnit && base.IsEqual(idRef);
        }
    }

    public class IdentityReferenceUnitFetcher : IIdentityReferenceFetcher
    {
        public void FetchIdentityReference(IdentityReferenceDTO reference, EsdhUserInfo uinf)
        {
            // DTOs of any other type are ignored and raise no error.
            if (!(reference is IdentityReferenceUnitDTO identityReferenceUnitDTO))
            {
                return;
            }

            // The search is limited to non-system organizations and passes no parent, unlike the
            // user fetcher.
            identityReferenceUnitDTO.Party = EsdhPartyService.GetNullablePartyFromSearchIdWithParent(
                    identityReferenceUnitDTO.GetPartyNumber(),
                    null,
                    ResultObjectType.NonSystemOrganizations,
                    uinf);
        }
    }
}
