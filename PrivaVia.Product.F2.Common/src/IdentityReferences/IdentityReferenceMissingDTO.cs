namespace PrivaVia.Product.F2.Common.IdentityReferences;

/// <summary>
/// Stands for a reference that a case template names but the identity references do not hold.
/// </summary>
public class IdentityReferenceMissingDTO : IdentityReferenceDTO
{
}
