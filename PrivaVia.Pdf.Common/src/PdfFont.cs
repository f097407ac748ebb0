/*
 * Fonts that PDF output can request, including bold, italic and oblique variants of Courier, Times
 * and Helvetica.
 */
using PrivaVia.Pdf.Common;

namespace PrivaVia.Pdf.Common
{
	public enum PdfFont
	{
		Arial,
		Courier,
		CourierBold,
		CourierOblique,
		CourierBoldOblique,
		TimesRoman,
		TimesItalic,
		TimesBold,
		TimesBoldItalic,
		Helvetica,
		HelveticaBold,
		HelveticaOblique,
		HelveticaBoldOblique
	}
}
