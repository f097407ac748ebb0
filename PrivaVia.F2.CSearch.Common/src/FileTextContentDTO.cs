/*
 * Holds the text taken from a file, with a status telling how getting that text turned out.
 */
namespace PrivaVia.F2.CSearch.Common
{
    public class FileTextContentDTO
    {
        public enum StatusType
        {
            Ok,
            Missing,
            Failed,
            NoDocument
        }

        public StatusType Status { get; set; }

        public string Text { get; set; }
    }
}
