/*
 * Request data for creating or updating a reference that holds a task guide key.
 */
namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class CreateOrUpdateTaskGuideIdentityReferenceArgs : CreateOrUpdateIdentityReferenceArgs
{
    public string TaskGuideKey { get; set; }
}
