/*
 * Contracts for merging several PDF files into one destination file. The extended form also stamps
 * per-file header texts with overlay parameters; both forms accept an optional repairer and a
 * safe-mode flag.
 */
using System.Collections.Generic;

namespace PrivaVia.Pdf.Common
{
	public interface IPdfConcatenator
	{
		void ConcatPDFFiles(IEnumerable<string> pdfFiles, string destFilePath, PdfRepairer repairer = null, bool safeMode = false);
	}

	public interface IHeaderStampingPdfConcatenator: IPdfConcatenator
	{
		void ConcatPDFFiles(IEnumerable<string> pdfFiles, string destFilePath, PdfOverlayParameters parameters, IEnumerable<string> fileHeaderTexts, PdfRepairer repairer = null, bool safeMode = false);
	}

    /// <summary>
    /// Given a page number, yields any number of overlay file and parameter pairs for that page.
    /// </summary>
    public delegate IEnumerable<(string overlayFileName, PdfOverlayParameters overlayParameters)> GetOverlaysForPageFunc(int pageNum);
}
