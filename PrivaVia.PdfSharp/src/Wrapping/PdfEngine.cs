namespace PrivaVia.PdfSharp.Wrapping
{
    /// <summary>
    /// The PDF libraries a caller may ask for. PDFsharp is the one this build carries; the
    /// factory serves the others through it too.
    /// </summary>
    public enum PdfEngine
    {
        PdfSharp,
        iTextSharp,
        AxPdf,
        PdfiumWrapper
    }
}
