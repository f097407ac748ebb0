using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.IdentityReferences;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    /// <summary>
    /// MyUnit type of IdentityReference, which does not contain a party number as this type will always point to the current user's unit in the current context
    /// </summary>
    [Relation("IdentityReferenceMyUnit", BaseTypeRelationColumn = "IdentityReferenceId")]
    public class IdentityReferenceMyUnit : IdentityReference
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public IdentityReferenceMyUnit() : base() { }

        /// <summary>
        /// Constructor initializing only public members
        /// </summary>
        /// <param name="args">Relevant create args</param>
        public IdentityReferenceMyUnit(CreateOrUpdateIdentityReferenceArgs args) : base(args) { }

        /// <summary>
        /// Convert IdentityReferenceMyUnit to IdentityReferenceMyUnitDTO
        /// </summary>
        public override IdentityReferenceDTO ToDTO()
        {
            // Only the base fields are copied, because this reference always resolves to the
            // current user's unit.
            var dto = new IdentityReferenceMyUnitDTO();
            PopulateDTO(dto);
            return dto;
        }

        /// <summary>
        /// Adds this identity refetrence to the list of references in the supplied identity references definition file
        /// </summary>
        /// <param name="idRefsDef">The identity references definition</param>
        public override void AddToDefinition(IdentityReferencesDefinition idRefsDef)
        {
            // MyUnit entries keep only the reference text and are listed apart from Me entries, so
            // the two kinds remain distinct when read back.
            idRefsDef.MyUnitReferences.Add(new IdentityReferenceDefinition() { Reference = Reference });
        }

        /// <summary>
        /// The type check keeps a MyUnit reference from comparing equal to a Me reference that has
        /// the same reference text.
        /// </summary>
        public override bool IsEqual(IdentityReference idRef)
        {
            if (!(idRef is IdentityReferenceMyUnit item))
                return false;

            return base.IsEqual(idRef);
        }
    }
}
