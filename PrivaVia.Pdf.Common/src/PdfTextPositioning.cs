/*
 * Six anchor positions for placed text, three along the top edge and three along the bottom edge.
 */
using PrivaVia.Pdf.Common;

namespace PrivaVia.Pdf.Common
{
	public enum PdfTextPositioning
	{
		TopLeft,
		TopCenter,
		TopRight,
		BottomLeft,
		BottomCenter,
		BottomRight
	}
}
