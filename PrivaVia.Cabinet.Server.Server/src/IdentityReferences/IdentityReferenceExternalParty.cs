/*
 * Identity reference that names an external party by party number, mapped to the
 * IdentityReferenceExternalParty relation with IdentityReferencePartyId as its base-type column.
 * It produces an IdentityReferenceExternalPartyDTO, adds itself to the ExternalParties list of a
 * definition, and supplies an IdentityReferenceExternalPartyFetcher to resolve the party later.
 */
using PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.IdentityReferences;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    [Relation("IdentityReferenceExternalParty", BaseTypeRelationColumn = "IdentityReferencePartyId")]
    public class IdentityReferenceExternalParty : IdentityReferenceParty
    {
        public IdentityReferenceExternalParty() {}

        public IdentityReferenceExternalParty(CreateOrUpdatePartyIdentityReferenceArgs args) : base(args) {}

        public override IdentityReferenceDTO ToDTO()
        {
            IdentityReferenceExternalPartyDTO dto = new IdentityReferenceExternalPartyDTO();
            PopulateDTO(dto);
            return dto;
        }

        public override void AddToDefinition(IdentityReferencesDefinition idRefsDef)
        {
            // Only Reference and PartyNumber reach the definition; Id and the audit fields are
            // left out.
            idRefsDef.ExternalParties.Add(new IdentityReferencesPartyNumberDefinition()
            {
                Reference = this.Reference,
                PartyNumber = this.PartyNumber
            });
        }

        public override IIdentityReferenceFetcher GetIdentityReferenceFetcher()
        {
            return new IdentityReferenceExternalPartyFetcher();
        }

        public override bool IsEqual(IdentityReference idRef)
        {
            // This type check makes any other reference kind unequal before the inherited
            // comparison runs, including another IdentityReferenceParty subclass with the same
            // values.
            IdentityReferenceExternalParty other = idRef as IdentityReferenceExternalParty;
            if (other == null) return false;
            return base.IsEqual(idRef);
        }
    }
}
