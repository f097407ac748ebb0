/*
 * Identity reference that adds a DateOffset string to the base fields, mapped to the
 * IdentityReferenceDeadline relation with IdentityReferenceId as its base-type column. It produces
 * an IdentityReferenceDeadlineDTO, adds Reference and DateOffset to the DateTimes list of a
 * definition, and keeps the null fetcher of the base, so nothing is resolved for it afterwards.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing;
using PrivaVia.Product.F2.Common.IdentityReferences;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    [Relation("IdentityReferenceDeadline", BaseTypeRelationColumn = "IdentityReferenceId" )]
    public class IdentityReferenceDeadline : IdentityReference
    {
        public string DateOffset { get; set; }

        public IdentityReferenceDeadline() {}

        public IdentityReferenceDeadline(CreateOrUpdateDeadlineIdentityReferenceArgs args) :base(args)
        {
            DateOffset = args.DateOffset;
        }

        public override IdentityReferenceDTO ToDTO()
        {
            IdentityReferenceDeadlineDTO dto = new IdentityReferenceDeadlineDTO();
            PopulateDTO(dto);
            // PopulateDTO copies only the shared fields, so DateOffset has to be set here.
            dto.DateOffset = DateOffset;
            return dto;
        }

        public override void AddToDefinition(IdentityReferencesDefinition idRefsDef)
        {
            idRefsDef.DateTimes.Add(new IdentityReferencesDateTimeDefinition()
            {
                Reference = this.Reference,
                DateOffset = this.DateOffset
            });
        }

        public override bool IsEqual(IdentityReference idRef)
        {
            IdentityReferenceDeadline other = idRef as IdentityReferenceDeadline;
            if (other == null) return false;
            // Equal only when both Reference and DateOffset match; string == compares them
            // ordinally and case-sensitively.
            return base.IsEqual(idRef) && DateOffset == other.DateOffset;
        }
    }
}
