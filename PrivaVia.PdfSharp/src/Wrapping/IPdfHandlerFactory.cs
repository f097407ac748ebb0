/*
 * Contract for getting a concatenator and a page-count provider for a chosen PdfEngine.
 */
namespace PrivaVia.PdfSharp.Wrapping
{
    public interface IPdfHandlerFactory
    {
        PdfConcatenator GetConcatenator(PdfEngine engine);

        PdfInfoProvider GetInfoProvider(PdfEngine engine);
    }
}
