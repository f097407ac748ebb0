using System.ComponentModel;

namespace PrivaVia.Product.F2.Common.DossierOperations
{
	/// <summary>
	/// Contains all the possible formats of a document attachment.
	/// </summary>
	public enum DocumentAttachmentFormat
	{
		/// <summary>
		/// Values 2 and 3 are unused; each Cleaned format is its base format plus 4. The text after
		/// "#" appears to act as a localization context.
		/// </summary>
		[Description("PDF")]
		Pdf = 0,

		[Description("Original#DocumentAttachmentFormat")]
		Original = 1,

		[Description("PdfCleaned#DocumentAttachmentFormat")]
		PdfCleaned = 4,

		[Description("OriginalCleaned#DocumentAttachmentFormat")]
		OriginalCleaned = 5,

		/// <summary>Sent as stored, like Original.</summary>
		Attachment = 6,

		/// <summary>Sent as a PDF, converted like Pdf.</summary>
		PDFSigned = 7
	}
}
