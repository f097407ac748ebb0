namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class IdentityReferenceExternalIdDTO : IdentityReferenceDTO
{
    public string ExternalId { get; set; }
    /// <summary>The enum item the external id points at, filled in by the server's fetcher.</summary>
    public EnumTypeItem Item { get; set; }
}
