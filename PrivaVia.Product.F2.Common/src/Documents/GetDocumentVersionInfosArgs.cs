/*
 * Names the document node whose version infos are requested; the empty constructor leaves the id
 * at zero.
 */
namespace PrivaVia.Product.F2.Common.Documents
{
    public class GetDocumentVersionInfosArgs
    {
        public long DocumentNodeId { get; set; }

        public GetDocumentVersionInfosArgs()
        {
        }

        public GetDocumentVersionInfosArgs(long documentNodeId)
        {
            DocumentNodeId = documentNodeId;
        }
    }
}
