/*
 * Task guide reference, which adds a task guide key to the common fields.
 */
namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class IdentityReferenceTaskGuideDTO : IdentityReferenceDTO
{
    public string TaskGuideKey { get; set; }
}
