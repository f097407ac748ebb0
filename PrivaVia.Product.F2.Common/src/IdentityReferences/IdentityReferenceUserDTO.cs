/*
 * User reference, which adds an optional parent party number to the party fields.
 */
namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class IdentityReferenceUserDTO : IdentityReferencePartyDTO
{
    public int? ParentPartyNumber { get; set; }
}
