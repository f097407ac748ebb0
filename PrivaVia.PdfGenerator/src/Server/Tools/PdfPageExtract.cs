using PrivaVia.ErrorHandling;
using PrivaVia.iText.Base;
using PrivaVia.Log;
using PrivaVia.Windows.FileHandling;
using System;
using System.Configuration;
using System.IO;

namespace PrivaVia.PdfGenerator.Server.Tools
{
    public static class PdfPageExtract
    {
        private static ILog _logger = LogManager.GetLogger(typeof(PdfPageExtract));
        
        /// <summary>
        /// The setting is in kilobytes. The default 2048 gives 2048 * 1024 = 2,097,152 bytes.
        /// </summary>
        private static int maxBytes = ConfigurationManager.AppSettings.Get("PreviewMaxSize", 2048) * 1024;
        private static int maxPages = ConfigurationManager.AppSettings.Get("PreviewMaxPages", int.MaxValue);

        public static byte[] ExtractPagesForPreview(byte[] content, ref string md5, int? initialPageCount, out int targetPageCount, bool usePdfSharpToGetPageNumbers, bool usePdfSharpToExtractPages)
        {
            var initialSize = content.Length;
            
            if (!initialPageCount.HasValue)
                initialPageCount = GetPageCount(content, usePdfSharpToGetPageNumbers);
            
            // A count of 0 makes the average page size infinite, so the byte limit gives 0 and the
            // target becomes 1. Since 1 >= 0, the check below then returns the original bytes
            // unchanged.
            targetPageCount = CalculateTargetNumberOfPDFPages(initialSize, initialPageCount > 0 ? initialPageCount.Value : 0);

            // Documents already within both limits are returned as they are, and md5 keeps the
            // caller's value.
            if (targetPageCount >= initialPageCount)
                return content;
            
            // Extraction works on file paths, so the input and output each need their own
            // temporary file.
            var tempPdf = WinFileUtils.GetRandomFilePath(".pdf");
            var tempExtractedPdf = WinFileUtils.GetRandomFilePath(".pdf");

            try
            {
                File.WriteAllBytes(tempPdf, content);

                ExtractPages(tempPdf, tempExtractedPdf, targetPageCount, usePdfSharpToExtractPages);

                content = File.ReadAllBytes(tempExtractedPdf);

                // The hash is recomputed only here, because only the trimmed copy differs from the
                // input.
                md5 = Utility.MD5.CalculateByteArrayHash(content);
                
                return content;
            }
            catch (MalformedPDFException e)
            {
                // Any failure while writing, extracting or reading back reaches the caller as
                // MalformedPdfException.
                throw new MalformedPdfException("Page extract failed", e);
            }
            catch (Exception ex)
            {
                throw new MalformedPdfException("Page extract failed", ex);
            }
            finally
            {
                // Both temporary files are removed on every path, including failures.
                WinFileUtils.TryDeleteFile(tempPdf);
                WinFileUtils.TryDeleteFile(tempExtractedPdf);
            }
        }
        
        private static int GetPageCount(byte[] content, bool usePdfSharpToGetPageNumbers)
        {
            if (usePdfSharpToGetPageNumbers)
                return GetPageCountPdfSharp(content);
            
            return GetPageCountiText(content);
        }
        
        private static int GetPageCountiText(byte[] content)
        {
            try
            {
                return PrivaVia.iText.Base.Utility.GetNumberOfPages(content);
            }
            catch (MalformedPDFException e)
            {
                // Returning 0 instead of throwing means an unreadable document is returned
                // untrimmed.
                _logger.Debug("Unable to find number of pages in pdf (using iText)", e);
                return 0;
            }
        }
        
        private static int GetPageCountPdfSharp(byte[] content)
        {
            try
            {
                return PrivaVia.PdfSharp.Utility.GetNumberOfPages(content);
            }
            catch (Exception e)
            {
                _logger.Debug("Unable to find number of pages in pdf (using PdfSharp)", e);
                return 0;
            }
        }
        
        private static void ExtractPages(string tempPdf, string tempExtractedPdf, int targetPageCount, bool usePdfSharpToExtractPages)
        {
            if (usePdfSharpToExtractPages)
                PrivaVia.PdfSharp.Utility.ExtractPDFPages(tempPdf, tempExtractedPdf, 0, targetPageCount);
            else
                PrivaVia.iText.Base.Utility.ExtractPDFPages(tempPdf, tempExtractedPdf, 1, targetPageCount);
        }

        /// <summary>
        /// Calculates the target number of pages to extract from the document.
        /// This is done in order to limit the size of the resulting preview file.
        /// </summary>
        /// <param name="initialByteCount">The number of bytes in the original document</param>
        /// <param name="initialPageCount">The number of pages in the original document</param>
        private static int CalculateTargetNumberOfPDFPages(int initialByteCount, int initialPageCount)
        {
            // No more pages than we're allowed to contain
            int limitedPages = Math.Min(initialPageCount, maxPages);

            // Average size for a page in this document.
            double avgPageSize = (double)initialByteCount / initialPageCount;

            // Assuming that there are approximately the same amount bytes per page in the document,
            // see how many pages we can include without going above the maximum preview size
            int limitedMaxPdfSize = (int)(maxBytes / avgPageSize);
            // Try to ensure that we get some round numbers for small documents.
            if (limitedMaxPdfSize > 10)
            {
                // Page counts above 10 are rounded down to a multiple of 10, so 37 becomes 30.
                limitedMaxPdfSize -= limitedMaxPdfSize % 10;
            }

            // For example, a 4 MB file with 100 pages averages 41,943 bytes per page. The 2 MB
            // limit then allows 50 pages, so 50 is the target unless maxPages is lower.
            int target = Math.Min(limitedPages, limitedMaxPdfSize);

            // If the PDF is supposed to be bigger than the max size of a preview (due to page count or byte count - but we only want to show the first page(s) in preview)
            // we should just show the first page.
            return Math.Max(1, target);
        }
    }
}
