using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.IdentityReferences;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    /// <summary>
    /// Me type of IdentityReference, which does not contain a party number as this type will always point to the current user in the current context
    /// </summary>
    [Relation("IdentityReferenceMe", BaseTypeRelationColumn = "IdentityReferenceId")]
    public class IdentityReferenceMe : IdentityReference
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public IdentityReferenceMe() : base() { }

        /// <summary>
        /// Constructor initializing only public members
        /// </summary>
        /// <param name="args">Relevant create args</param>
        public IdentityReferenceMe(CreateOrUpdateIdentityReferenceArgs args) : base(args) { }

        /// <summary>
        /// Convert IdentityReferenceMe to IdentityReferenceMeDTO
        /// </summary>
        public override IdentityReferenceDTO ToDTO()
        {
            // No party number is copied, because this kind always resolves to the current user in
            // the current context.
            var dto = new IdentityReferenceMeDTO();
            PopulateDTO(dto);
            return dto;
        }

        /// <summary>
        /// Adds this identity refetrence to the list of references in the supplied identity references definition file
        /// </summary>
        /// <param name="idRefsDef">The identity references definition</param>
        public override void AddToDefinition(IdentityReferencesDefinition idRefsDef)
        {
            // Only the reference text is stored in the definition, since there is no party data to
            // keep.
            idRefsDef.MeReferences.Add(new IdentityReferenceDefinition() { Reference = Reference });
        }

        /// <summary>
        /// Two Me references are equal whenever the base fields match, because this type has no
        /// fields of its own.
        /// </summary>
        public override bool IsEqual(IdentityReference idRef)
        {
            if (!(idRef is IdentityReferenceMe item))
                return false;

            return base.IsEqual(idRef);
        }
    }
}
