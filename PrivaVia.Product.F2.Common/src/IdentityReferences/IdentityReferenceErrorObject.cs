/*
 * Pairs a reference text with its kind; import results report problems with these.
 */
namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class IdentityReferenceErrorObject
{
    public string Reference { get; set; }
    public IdentityReferenceItemType Type { get; set; }
}
