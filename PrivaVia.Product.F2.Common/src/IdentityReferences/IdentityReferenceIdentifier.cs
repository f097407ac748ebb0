namespace PrivaVia.Product.F2.Common.IdentityReferences;

/// <summary>Names one stored reference by its kind and id.</summary>
public class IdentityReferenceIdentifier
{
    public IdentityReferenceItemType Type { get; set; }
    public int IdentityReferenceId { get; set; }
}
