/*
 * Identity reference with only the base fields, mapped to the IdentityReferenceDossierSender
 * relation with IdentityReferenceId as its base-type column. It produces an
 * IdentityReferenceDossierSenderDTO, adds only its Reference to DossierSenderReferences, and keeps
 * the null fetcher of the base.
 */
using PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.IdentityReferences;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    [Relation("IdentityReferenceDossierSender", BaseTypeRelationColumn = "IdentityReferenceId")]
    public class IdentityReferenceDossierSender : IdentityReference
    {
        public IdentityReferenceDossierSender() {}

        public IdentityReferenceDossierSender(CreateOrUpdateIdentityReferenceArgs args) : base(args) {}

        public override IdentityReferenceDTO ToDTO()
        {
            IdentityReferenceDossierSenderDTO dto = new IdentityReferenceDossierSenderDTO();
            PopulateDTO(dto);
            return dto;
        }

        public override void AddToDefinition(IdentityReferencesDefinition idRefsDef)
        {
            // A plain IdentityReferenceDefinition is enough here because there is no party number
            // or external id to carry.
            idRefsDef.DossierSenderReferences.Add(new IdentityReferenceDefinition()
            {
                Reference = this.Reference
            });
        }

        public override bool IsEqual(IdentityReference idRef)
        {
            IdentityReferenceDossierSender other = idRef as IdentityReferenceDossierSender;
            if (other == null) return false;
            // Past the type check, equality rests on Reference alone, since this class adds no
            // fields.
            return base.IsEqual(idRef);
        }
    }
}
