/*
 * Hands page counting of an in-memory PDF to Utility.GetNumberOfPages.
 */
namespace PrivaVia.PdfSharp.Wrapping
{
    public class PdfInfoProvider
    {
        public int GetNumberOfPages(byte[] content) => Utility.GetNumberOfPages(content);
    }
}
