/*
 * Adds the document node id to the shared external-link arguments.
 */
using PrivaVia.Product.F2.Common.Links;

namespace PrivaVia.Product.F2.Common.Documents
{
    public class GetExternalDocumentLinkArgs : GetExternalLinkArgs
    {
        public long DocumentNodeId { get; set; }
    }
}
