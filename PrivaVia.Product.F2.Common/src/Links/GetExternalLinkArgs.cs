namespace PrivaVia.Product.F2.Common.Links
{
    /// <summary>
    /// Common arguments for an external link to a dossier or to one of its documents.
    /// </summary>
    public class GetExternalLinkArgs
    {
        public long DossierNodeId { get; set; }
    }
}
