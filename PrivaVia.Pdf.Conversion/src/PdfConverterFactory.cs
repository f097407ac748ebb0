using System;
using System.Threading.Tasks;
using PrivaVia.Pdf.Common;
using PrivaVia.Pdf.Common.Configuration;
using PrivaVia.Pdf.Common.Multiprocessing;

namespace PrivaVia.Pdf.Conversion {
	/// <summary>
	/// Makes a PDF with the converter type given, in a slave of the pool for that engine, with the configured default
	/// timeouts. A failed conversion throws.
	/// </summary>
	public static class PdfConverterFactory {
		public static async Task<PdfConversionResultObj> MakePdfAsync(Type converterType, string filePath, string destFilePath, PdfConverterArguments arguments) {
			var result = await MultiProcessing.PdfConversionTaskAsync(converterType, PdfConversionTaskKind.Conversion, filePath, destFilePath, arguments,
				PdfConfiguration.DefaultNoProgressTimeout.Value, PdfConfiguration.DefaultWithProgressTimeout.Value, null);
			return new PdfConversionResultObj((string)result);
		}

		public static PdfConversionResultObj MakePdf(Type converterType, string filePath, string destFilePath, PdfConverterArguments arguments) {
			return MakePdfAsync(converterType, filePath, destFilePath, arguments).GetAwaiter().GetResult();
		}
	}
}
