using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.IdentityReferences;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    /// <summary>
    /// Base type for all identity references that are pointing at a speciifc party (or parts of its data)
    /// </summary>
    [Relation("IdentityReferenceParty", BaseTypeRelationColumn = "IdentityReferenceId")]
    public class IdentityReferenceParty : IdentityReference
    {
        /// <summary>
        /// Party number of identity reference
        /// </summary>
        public int PartyNumber { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public IdentityReferenceParty() : base() { }

        /// <summary>
        /// Constructor initializing only public members
        /// </summary>
        /// <param name="args">Relevant create args</param>
        public IdentityReferenceParty(CreateOrUpdatePartyIdentityReferenceArgs args) : base(args)
        {
            // Calling .Value throws when PartyNumber is null, so the create args must always
            // include a party number for this type.
            PartyNumber = args.PartyNumber.Value;
        }

        /// <summary>
        /// Populate a IdentityReferenceDTO from this IdentityReference
        /// </summary>
        /// <param name="dto">The DTO to populate</param>
        public void PopulateDTO(IdentityReferencePartyDTO dto)
        {
            // Base fields are filled in first, then the party number is added on top.
            base.PopulateDTO(dto);
            dto.PartyNumber = PartyNumber;
        }

        public override bool IsEqual(IdentityReference idRef)
        {
            if (!(idRef is IdentityReferenceParty item))
                return false;

            // References that point to different parties are unequal even when their reference
            // text matches.
            return base.IsEqual(idRef) && PartyNumber == item.PartyNumber;
        }
    }
}
