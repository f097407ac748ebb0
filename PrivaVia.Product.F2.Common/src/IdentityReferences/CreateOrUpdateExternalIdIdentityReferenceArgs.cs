/*
 * Request data for creating or updating a reference that carries an external id.
 */
namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class CreateOrUpdateExternalIdIdentityReferenceArgs : CreateOrUpdateIdentityReferenceArgs
{
    public string ExternalId { get; set; }
}
