/*
 * Holds only the common reference fields, with none of its own.
 */
namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class IdentityReferenceMeDTO : IdentityReferenceDTO
{
}
