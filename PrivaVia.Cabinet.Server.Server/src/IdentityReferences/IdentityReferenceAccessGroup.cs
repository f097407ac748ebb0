/*
 * Identity reference that names an access group by party number, mapped to the
 * IdentityReferenceAccessGroup relation with IdentityReferencePartyId as its base-type column. It
 * produces an IdentityReferenceAccessGroupDTO, adds itself to the SecurityGroups list of a
 * definition, and supplies an IdentityReferenceAccessGroupFetcher to resolve the group later.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing;
using PrivaVia.Product.F2.Common.IdentityReferences;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    [Relation("IdentityReferenceAccessGroup", BaseTypeRelationColumn = "IdentityReferencePartyId")]
    public class IdentityReferenceAccessGroup : IdentityReferenceParty
    {
        public IdentityReferenceAccessGroup() {}

        public IdentityReferenceAccessGroup(CreateOrUpdatePartyIdentityReferenceArgs args) : base(args) {}

        public override IdentityReferenceDTO ToDTO()
        {
            IdentityReferenceAccessGroupDTO dto = new IdentityReferenceAccessGroupDTO();
            PopulateDTO(dto);
            return dto;
        }

        public override void AddToDefinition(IdentityReferencesDefinition idRefsDef)
        {
            // Only Reference and PartyNumber reach the definition; Id and the audit fields are
            // left out.
            idRefsDef.SecurityGroups.Add(new IdentityReferencesPartyNumberDefinition()
            {
                Reference = this.Reference,
                PartyNumber = this.PartyNumber
            });
        }

        public override IIdentityReferenceFetcher GetIdentityReferenceFetcher()
        {
            return new IdentityReferenceAccessGroupFetcher();
        }

        public override bool IsEqual(IdentityReference idRef)
        {
            // This type check makes any other reference kind unequal before the inherited
            // comparison runs, including another IdentityReferenceParty subclass with the same
            // values.
            IdentityReferenceAccessGroup other = idRef as IdentityReferenceAccessGroup;
            if (other == null) return false;
            return base.IsEqual(idRef);
        }
    }
}
