/*
 * Where a temporary resource is held; the enum is stored in one byte.
 */
using PrivaVia.Pdf.Common;

namespace PrivaVia.Pdf.Common
{
	public enum PdfTempResourceLocation : byte
	{
		DBContent,
		LocalFile,
		Document
	}
}
