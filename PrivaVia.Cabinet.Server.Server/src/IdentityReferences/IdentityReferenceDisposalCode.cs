/*
 * Identity reference to a disposal code, named by the external id it inherits from
 * IdentityReferenceExternalId, and mapped to the IdentityReferenceDisposalCode relation with
 * IdentityReferenceAbbreviationId as its base-type column. It produces an
 * IdentityReferenceDisposalCodeDTO, adds itself to the DisposalCodes list of a definition, and
 * supplies an IdentityReferenceDisposalCodeFetcher to look up the matching enum item.
 */
using PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.IdentityReferences;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    [Relation("IdentityReferenceDisposalCode", BaseTypeRelationColumn = "IdentityReferenceAbbreviationId")]
    public class IdentityReferenceDisposalCode : IdentityReferenceExternalId
    {
        public IdentityReferenceDisposalCode() {}

        public IdentityReferenceDisposalCode(CreateOrUpdateExternalIdIdentityReferenceArgs args) : base(args) {}

        public override IdentityReferenceDTO ToDTO()
        {
            IdentityReferenceDisposalCodeDTO dto = new IdentityReferenceDisposalCodeDTO();
            // Overload resolution uses the static DTO type, so the ExternalId-copying PopulateDTO
            // runs when this DTO type derives from IdentityReferenceExternalIdDTO.
            PopulateDTO(dto);
            return dto;
        }

        public override void AddToDefinition(IdentityReferencesDefinition idRefsDef)
        {
            idRefsDef.DisposalCodes.Add(new IdentityReferencesExternalIdDefinition()
            {
                Reference = this.Reference,
                ExternalId = this.ExternalId
            });
        }

        public override IIdentityReferenceFetcher GetIdentityReferenceFetcher()
        {
            return new IdentityReferenceDisposalCodeFetcher();
        }

        public override bool IsEqual(IdentityReference idRef)
        {
            // Checked first, so a disposal code never equals an action code that has the same
            // Reference and ExternalId.
            IdentityReferenceDisposalCode other = idRef as IdentityReferenceDisposalCode;
            if (other == null) return false;
            return base.IsEqual(idRef);
        }
    }
}
