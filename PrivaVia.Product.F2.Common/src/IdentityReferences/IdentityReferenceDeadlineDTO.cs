/*
 * Deadline reference, which adds a date offset to the common fields.
 */
namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class IdentityReferenceDeadlineDTO : IdentityReferenceDTO
{
    public string DateOffset { get; set; }
}
