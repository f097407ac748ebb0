/*
 * Opens PDFs with iText through Open, which turns an IOException while reading into
 * MalformedPDFException and refuses an encrypted file not opened with full permissions; the other
 * methods then count pages or copy a page range to a new file.
 */
using System.IO;
using iTextSharp.text.pdf;
using PrivaVia.ErrorHandling;

namespace PrivaVia.iText.Base
{
    /// <summary>
    /// Page counting and page extraction with iText (the iTextSharp.LGPLv2.Core package).
    /// </summary>
    public static class Utility
    {
        public static int GetNumberOfPages(byte[] content)
        {
            using (var reader = Open(() => new PdfReader(content)))
                return reader.NumberOfPages;
        }

        /// <summary>
        /// Writes pages fromPage to toPage (1-based, both included) of the input to a new file.
        /// </summary>
        public static void ExtractPDFPages(string inputFilePath, string outputFilePath, int fromPage, int toPage)
        {
            using (var reader = Open(() => new PdfReader(inputFilePath)))
            {
                // The range string, e.g. "2-4" for pages 2, 3 and 4, limits the reader to those
                // pages, so the stamper below writes only them.
                reader.SelectPages($"{fromPage}-{toPage}");
                using (var output = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write))
                    new PdfStamper(reader, output).Close();
            }
        }

        internal static PdfReader Open(System.Func<PdfReader> open)
        {
            PdfReader reader;
            try
            {
                reader = open();
            }
            catch (IOException ex)
            {
                throw new MalformedPDFException(ex.Message, ex);
            }
            if (reader.IsEncrypted() && !reader.IsOpenedWithFullPermissions)
            {
                // Closed before throwing, since the caller never receives the reader to close it.
                reader.Close();
                throw new PasswordProtectedPDFException("The PDF is password protected");
            }
            return reader;
        }
    }
}
