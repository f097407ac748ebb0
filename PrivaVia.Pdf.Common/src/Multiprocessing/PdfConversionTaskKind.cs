/*
 * Separates the preparatory step of a PDF task from the conversion itself.
 */
namespace PrivaVia.Pdf.Common.Multiprocessing
{
	public enum PdfConversionTaskKind
	{
		PreConversion,
		Conversion
	}
}
