/*
 * Extends the party reference request with an optional MemberShipOrganizationId.
 */
namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class CreateOrUpdateUserIdentityReferenceArgs : CreateOrUpdatePartyIdentityReferenceArgs
{
    public int? MemberShipOrganizationId { get; set; }
}
