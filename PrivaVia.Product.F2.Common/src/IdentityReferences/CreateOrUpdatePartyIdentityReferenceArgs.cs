/*
 * Request data for creating or updating a party reference, whose party number may be null.
 */
namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class CreateOrUpdatePartyIdentityReferenceArgs : CreateOrUpdateIdentityReferenceArgs
{
    public int? PartyNumber { get; set; }
}
