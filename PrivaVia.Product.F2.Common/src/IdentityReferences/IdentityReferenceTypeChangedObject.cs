/*
 * Error entry for a reference whose kind differs from the kind it had before.
 */
namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class IdentityReferenceTypeChangedObject : IdentityReferenceErrorObject
{
    public IdentityReferenceItemType PreviousType { get; set; }
}
