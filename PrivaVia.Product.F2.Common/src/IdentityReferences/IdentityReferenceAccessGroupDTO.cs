namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class IdentityReferenceAccessGroupDTO : IdentityReferencePartyDTO
{
    /// <summary>The access group exists but the current user may not see it, so Party stays unset.</summary>
    public bool MissingAccess { get; set; }
}
