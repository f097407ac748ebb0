/*
 * Identity reference that names a distribution list by party number, mapped to the
 * IdentityReferenceDistributionList relation with IdentityReferencePartyId as its base-type
 * column. It produces an IdentityReferenceDistributionListDTO, adds itself to the
 * DistributionListReferences list of a definition, and supplies an
 * IdentityReferenceDistributionListFetcher to resolve the list later.
 */
using PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.IdentityReferences;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    [Relation("IdentityReferenceDistributionList", BaseTypeRelationColumn = "IdentityReferencePartyId")]
    public class IdentityReferenceDistributionList : IdentityReferenceParty
    {
        public IdentityReferenceDistributionList() {}

        public IdentityReferenceDistributionList(CreateOrUpdatePartyIdentityReferenceArgs args) : base(args) {}

        public override IdentityReferenceDTO ToDTO()
        {
            IdentityReferenceDistributionListDTO dto = new IdentityReferenceDistributionListDTO();
            PopulateDTO(dto);
            return dto;
        }

        public override void AddToDefinition(IdentityReferencesDefinition idRefsDef)
        {
            // Only Reference and PartyNumber reach the definition; Id and the audit fields are
            // left out.
            idRefsDef.DistributionListReferences.Add(new IdentityReferencesPartyNumberDefinition()
            {
                Reference = this.Reference,
                PartyNumber = this.PartyNumber
            });
        }

        public override IIdentityReferenceFetcher GetIdentityReferenceFetcher()
        {
            return new IdentityReferenceDistributionListFetcher();
        }

        public override bool IsEqual(IdentityReference idRef)
        {
            // This type check makes any other reference kind unequal before the inherited
            // comparison runs, including another IdentityReferenceParty subclass with the same
            // values.
            IdentityReferenceDistributionList other = idRef as IdentityReferenceDistributionList;
            if (other == null) return false;
            return base.IsEqual(idRef);
        }
    }
}
