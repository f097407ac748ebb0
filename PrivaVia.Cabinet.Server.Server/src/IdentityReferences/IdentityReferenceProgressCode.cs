using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.IdentityReferences;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    /// <summary>
    /// The progress code type of identity reference with a custom extra name
    /// </summary>
    [Relation("IdentityReferenceProgressCode", BaseTypeRelationColumn = "IdentityReferenceId")]
    public class IdentityReferenceProgressCode : IdentityReference
    {
        /// <summary>
        /// Name of the Progress Code
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public IdentityReferenceProgressCode() : base() { }

        /// <summary>
        /// Constructor initializing only public members
        /// </summary>
        /// <param name="args">Relevant create args</param>
        public IdentityReferenceProgressCode(CreateOrUpdateProgressCodeIdentityReferenceArgs args) : base(args)
        {
            // Name is a custom display name kept alongside the code, so it is also copied into the
            // DTO and the definition and compared in IsEqual.
            Name = args.Name;
        }

        /// <summary>
        /// Convert IdentityReferenceProgressCode to IdentityReferenceProgressCodeDTO
        /// </summary>
        public override IdentityReferenceDTO ToDTO()
        {
            var dto = new IdentityReferenceProgressCodeDTO();
            PopulateDTO(dto);
            // Name is set after PopulateDTO, so the shared population step cannot overwrite it.
            dto.Name = Name;
            return dto;
        }

        /// <summary>
        /// Adds this identity refetrence to the list of references in the supplied identity references definition file
        /// </summary>
        /// <param name="idRefsDef">The identity references definition</param>
        public override void AddToDefinition(IdentityReferencesDefinition idRefsDef)
        {
            // The name is stored with the reference, so the custom name survives a write to the
            // definition and a read back.
            idRefsDef.ProgressCodes.Add(new IdentityReferencesNameDefinition() { Reference = Reference, Name = Name });
        }

        public override bool IsEqual(IdentityReference idRef)
        {
            if (!(idRef is IdentityReferenceProgressCode item))
                return false;

            // Two progress codes with the same reference but different names compare as unequal.
            return base.IsEqual(idRef) && Name == item.Name;
        }
    }
}
