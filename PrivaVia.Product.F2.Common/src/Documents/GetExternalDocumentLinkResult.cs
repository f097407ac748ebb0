/*
 * External-link result for a document, with no fields of its own.
 */
using PrivaVia.Product.F2.Common.Links;

namespace PrivaVia.Product.F2.Common.Documents
{
    public class GetExternalDocumentLinkResult : GetExternalLinkResult
    {
    }
}
