/*
 * Stores a user identity reference that adds an optional parent party number to
 * IdentityReferenceParty. The args constructor takes the parent from MemberShipOrganizationId.
 * That value flows into the DTO from ToDTO and into the definition entry from AddToDefinition,
 * where it is stored as UnitPartyNumber. The fetcher passes the same parent to the party search,
 * limited to users. Two user references are equal only when the base fields match and the parent
 * numbers match.
 */
using PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.IdentityReferences;
using static PrivaVia.Product.F2.Common.EsdhPartySearchArguments;
using Newtonsoft.Json;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    [Relation("IdentityReferenceUser", BaseTypeRelationColumn = "IdentityReferencePartyId")]
    public class IdentityReferenceUser : IdentityReferenceParty
    {
        /// <summary>
        /// Null means no membership organization is given.
        /// </summary>
        public int? ParentPartyNumber { get; set; }

        public IdentityReferenceUser() : base()
        {

        }

        public IdentityReferenceUser(CreateOrUpdateUserIdentityReferenceArgs args) : base(args)
        {
            // The argument's name differs from the property's: MemberShipOrganizationId becomes
            // ParentPartyNumber.
            ParentPartyNumber = args.MemberShipOrganizationId;
        }

        public override IdentityReferenceDTO ToDTO()
        {
            IdentityReferenceUserDTO result = new IdentityReferenceUserDTO();
            PopulateDTO(result);
            result.ParentPartyNumber = ParentPartyNumber;

            return result;
        }

        public override void AddToDefinition(IdentityReferencesDefinition idRefsDef)
        {
            // UserReferences must be non-null, so the definition has to be built with its key
            // constructor.
            idRefsDef.UserReferences.Add(new IdentityReferencesUserDefinition
            {
                Reference = Reference,
                PartyNumber = PartyNumber,
                UnitPartyNumber = ParentPartyNumber
            });
        }

        public override IIdentityReferenceFetcher GetIdentityReferenceFetcher()
        {
            return new IdentityReferenceUserFetcher();
        }

        public override bool IsEqual(IdentityReference idRef)
        {
            // Nullable comparison: null equals null, and null against any value, such as 5, is
            // false.
            if (idRef is IdentityReferenceUser userRef)
            {
                return base.IsEqual(idRef)
                       && ParentPartyNumber == userRef.ParentPartyNumber;
            }

            return false;
        }
    }

    public class IdentityReferenceUserFetcher : IIdentityReferenceFetcher
    {
        public void FetchIdentityReference(IdentityReferenceDTO reference, EsdhUserInfo uinf)
        {
            // DTOs of any other type are ignored and raise no error.
            if (!(reference is IdentityReferenceUserDTO identityReferenceUserDTO))
            {
                return;
            }

            // This is the only fetcher that passes a parent number, read from the DTO rather than
            // from the entity.
            identityReferenceUserDTO.Party = EsdhPartyService.GetNullablePartyFromSearchIdWithParent(
                    identityReferenceUserDTO.GetPartyNumber(),
                    identityReferenceUserDTO.ParentPartyNumber,
                    ResultObjectType.Users,
                    uinf);
        }
    }
}
