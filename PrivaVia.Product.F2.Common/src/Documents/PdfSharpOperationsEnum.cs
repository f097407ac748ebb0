namespace PrivaVia.Product.F2.Common.Documents
{
	/// <summary>
	/// Operations supported by PDFsharp
	/// </summary>
	[System.Flags]
	public enum PdfSharpOperationsEnum
	{
		/// <summary>
		/// A flags enum: None is 0, and each operation takes its own bit.
		/// </summary>
		None = 0,

		/// <summary>
		/// PDF Sharp can count the pages of a PDF
		/// </summary>
		GetPageCount = 0x0001,

		ConcatenatePDFs = 0x0002,

		CreatePublicDisclosure = 0x0004,

		ExtractPages = 0x0008,

		/// <summary>
		/// AllOperations equals 0x000F; it must be extended whenever a new operation bit is added.
		/// </summary>
		AllOperations = GetPageCount | ConcatenatePDFs | CreatePublicDisclosure | ExtractPages
	}
}
