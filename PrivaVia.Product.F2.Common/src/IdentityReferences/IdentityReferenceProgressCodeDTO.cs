/*
 * Progress code reference, which adds the code's name to the common fields.
 */
namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class IdentityReferenceProgressCodeDTO : IdentityReferenceDTO
{
    public string Name { get; set; }
}
