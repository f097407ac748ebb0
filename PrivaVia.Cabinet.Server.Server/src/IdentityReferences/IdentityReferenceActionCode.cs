/*
 * Identity reference to an action code, named by the external id it inherits from
 * IdentityReferenceExternalId, and mapped to the IdentityReferenceActionCode relation with
 * IdentityReferenceAbbreviationId as its base-type column. It produces an
 * IdentityReferenceActionCodeDTO, adds itself to the ActionCodes list of a definition, and
 * supplies an IdentityReferenceActionCodeFetcher to look up the matching enum item.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing;
using PrivaVia.Product.F2.Common.IdentityReferences;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    [Relation("IdentityReferenceActionCode", BaseTypeRelationColumn = "IdentityReferenceAbbreviationId")]
    public class IdentityReferenceActionCode : IdentityReferenceExternalId
    {
        public IdentityReferenceActionCode() {}

        public IdentityReferenceActionCode(CreateOrUpdateExternalIdIdentityReferenceArgs args) : base(args) {}

        public override IdentityReferenceDTO ToDTO()
        {
            IdentityReferenceActionCodeDTO dto = new IdentityReferenceActionCodeDTO();
            // Overload resolution uses the static DTO type, so the ExternalId-copying PopulateDTO
            // runs when this DTO type derives from IdentityReferenceExternalIdDTO.
            PopulateDTO(dto);
            return dto;
        }

        public override void AddToDefinition(IdentityReferencesDefinition idRefsDef)
        {
            idRefsDef.ActionCodes.Add(new IdentityReferencesExternalIdDefinition()
            {
                Reference = this.Reference,
                ExternalId = this.ExternalId
            });
        }

        public override IIdentityReferenceFetcher GetIdentityReferenceFetcher()
        {
            return new IdentityReferenceActionCodeFetcher();
        }

        public override bool IsEqual(IdentityReference idRef)
        {
            // Checked first, so an action code never equals a disposal code that has the same
            // Reference and ExternalId.
            IdentityReferenceActionCode other = idRef as IdentityReferenceActionCode;
            if (other == null) return false;
            return base.IsEqual(idRef);
        }
    }
}
