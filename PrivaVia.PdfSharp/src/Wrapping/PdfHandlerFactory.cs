namespace PrivaVia.PdfSharp.Wrapping
{
    /// <summary>
    /// Hands out the PDF handlers of an engine; every engine is served by PDFsharp.
    /// </summary>
    public class PdfHandlerFactory : IPdfHandlerFactory
    {
        public PdfConcatenator GetConcatenator(PdfEngine engine) => new PdfConcatenator();

        public PdfInfoProvider GetInfoProvider(PdfEngine engine) => new PdfInfoProvider();
    }
}
