/*
 * Contracts for PDF work: a pre-conversion step, file-to-PDF conversion that returns a path and
 * can release resources, and string-to-PDF conversion with a base URL in synchronous and
 * asynchronous forms.
 */
namespace PrivaVia.Pdf.Common
{
	public interface IPdfPreConverter
	{
		PdfPreConversionResult RunPreConversion(string inputFile, PdfConverterArguments arguments);
	}

	public interface IPdfConverter
	{
		string ConvertToPdf(string filePath, string destFilePath, PdfConverterArguments arguments);

        bool ReleaseResources();
    }

     public interface IStringToPdfConverter
	 {
		 void ConvertStringToPdf(string value, string destFilePath, string baseUrl, PdfConverterArguments arguments);
	 }

	 public interface IStringToPdfConverterAsync
	 {
		 System.Threading.Tasks.Task ConvertStringToPdfAsync(string value, string destFilePath, string baseUrl, PdfConverterArguments arguments);
	 }
}
