/*
 * Stores a team identity reference that adds no fields to IdentityReferenceParty, and supplies the
 * fetcher that resolves its party. ToDTO returns a team DTO filled only by PopulateDTO.
 * AddToDefinition writes the reference name and PartyNumber into TeamReferences.
 * GetIdentityReferenceFetcher returns a new IdentityReferenceTeamFetcher. The fetcher later sets
 * the DTO's Party by looking up the party number among teams, with no parent number.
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
    [Relation("IdentityReferenceTeam", BaseTypeRelationColumn = "IdentityReferencePartyId")]
    public class IdentityReferenceTeam : IdentityReferenceParty
    {
        public IdentityReferenceTeam() : base()
        {

        }

        public IdentityReferenceTeam(CreateOrUpdatePartyIdentityReferenceArgs args) : base(args)
        {
        }

        public override IdentityReferenceDTO ToDTO()
        {
            IdentityReferenceTeamDTO result = new IdentityReferenceTeamDTO();
            PopulateDTO(result);

            return result;
        }

        public override void AddToDefinition(IdentityReferencesDefinition idRefsDef)
        {
            // TeamReferences must be non-null, so the definition has to be built with its key
            // constructor.
            idRefsDef.TeamReferences.Add(new IdentityReferencesPartyNumberDefinition
            {
                Reference = Reference,
                PartyNumber = PartyNumber,
            });
        }

        public override IIdentityReferenceFetcher GetIdentityReferenceFetcher()
        {
            return new IdentityReferenceTeamFetcher();
        }

        public override bool IsEqual(IdentityReference idRef)
        {
            // Without the type test, a unit or user reference with the same base fields would
            // count as equal to a team.
            return idRef is IdentityReferenceTeam && base.IsEqual(idRef);
        }
    }

    public class IdentityReferenceTeamFetcher : IIdentityReferenceFetcher
    {
        public void FetchIdentityReference(IdentityReferenceDTO reference, EsdhUserInfo uinf)
        {
            // DTOs of any other type are left untouched and raise no error.
            if (!(reference is IdentityReferenceTeamDTO identityReferenceTeamDTO))
            {
                return;
            }

            // Passes null as the parent, unlike the user fetcher, which passes ParentPartyNumber;
            // the search is limited to teams.
            identityReferenceTeamDTO.Party = EsdhPartyService.GetNullablePartyFromSearchIdWithParent(
                    identityReferenceTeamDTO.GetPartyNumber(),
                    null,
                    ResultObjectType.Teams,
                    uinf);
        }
    }
}
