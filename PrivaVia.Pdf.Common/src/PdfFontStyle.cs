using System;

namespace PrivaVia.Pdf.Common
{
	/// <summary>
	/// Combinable style flags, where BoldItalic is Bold plus Italic, value 3.
	/// </summary>
	[Flags]
	public enum PdfFontStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		Underline = 4,
		Strikethru = 8,
		BoldItalic = Bold | Italic,
	}
}
