/*
 * Outcome of a document selection: an Ok flag and a message.
 */
namespace PrivaVia.Product.F2.Common.Documents
{
    public class DocumentSelectionResult
    {
        public bool Ok { get; set; }
        public string Message { get; set; }
    }
}
