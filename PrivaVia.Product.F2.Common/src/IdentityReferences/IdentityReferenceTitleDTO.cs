/*
 * Title reference, which adds the title text to the common fields.
 */
namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class IdentityReferenceTitleDTO : IdentityReferenceDTO
{
    public string Title { get; set; }
}
