/*
 * Request data for creating or updating a reference that holds a title.
 */
namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class CreateOrUpdateTitleIdentityReferenceArgs : CreateOrUpdateIdentityReferenceArgs
{
    public string Title { get; set; }
}
