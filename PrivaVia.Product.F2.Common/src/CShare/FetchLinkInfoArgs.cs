namespace PrivaVia.Product.F2.Common.CShare;

/// <summary>
/// Info used to retrieve info about a created-link in a case DossierNode 
/// </summary>
public class FetchLinkInfoArgs
{
    /// <summary>
    /// The dossierNodeId of the case DossierNode to check for links
    /// </summary>
    public long DossierNodeId { get; set; }
}
