/*
 * Names one stored reference to delete, together with a confirmation flag.
 */
namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class DeleteIdentityReferencesArgs
{
    public IdentityReferenceIdentifier IdentityReference { get; set; }
    public bool Confirmed { get; set; }
}
