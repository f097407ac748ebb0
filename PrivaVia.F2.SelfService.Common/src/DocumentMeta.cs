/*
 * Result of a document lookup: whether documents exist, and their titles.
 */
namespace PrivaVia.F2.SelfService.Common
{
    public class DocumentMeta
    {
        public bool HasDocuments { get; set; }
        public string[] DocumentTitles { get; set; }
    }
}
