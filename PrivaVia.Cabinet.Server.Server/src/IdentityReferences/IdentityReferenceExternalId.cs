/*
 * Intermediate identity reference that adds an external id, kept in the Abbreviation column of the
 * IdentityReferenceAbbreviation relation; the action-code and disposal-code references derive from
 * it and add their own relations.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.IdentityReferences;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    [Relation("IdentityReferenceAbbreviation", BaseTypeRelationColumn = "IdentityReferenceId")]
    public class IdentityReferenceExternalId : IdentityReference
    {
        [Mapping(ColumnName = "Abbreviation")]
        public string ExternalId { get; set; }

        public IdentityReferenceExternalId() {}

        public IdentityReferenceExternalId(CreateOrUpdateExternalIdIdentityReferenceArgs args) : base(args)
        {
            ExternalId = args.ExternalId;
        }

        /// <summary>
        /// An overload, not an override: it is chosen only when the argument's static type is
        /// IdentityReferenceExternalIdDTO or a subtype, and then copies ExternalId after the shared
        /// fields.
        /// </summary>
        public void PopulateDTO(IdentityReferenceExternalIdDTO dto)
        {
            base.PopulateDTO(dto);
            dto.ExternalId = ExternalId;
        }

        public override bool IsEqual(IdentityReference idRef)
        {
            IdentityReferenceExternalId other = idRef as IdentityReferenceExternalId;
            if (other == null) return false;
            // Both Reference and ExternalId must match; subclasses add their own type check before
            // calling this.
            return base.IsEqual(idRef) && ExternalId == other.ExternalId;
        }
    }
}
