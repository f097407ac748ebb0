/*
 * Request data for creating or updating a deadline reference, adding its date offset.
 */
namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class CreateOrUpdateDeadlineIdentityReferenceArgs : CreateOrUpdateIdentityReferenceArgs
{
    public string DateOffset { get; set; }
}
