/*
 * Request data for creating or updating a progress code reference, which adds a name.
 */
namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class CreateOrUpdateProgressCodeIdentityReferenceArgs : CreateOrUpdateIdentityReferenceArgs
{
    public string Name { get; set; }
}
