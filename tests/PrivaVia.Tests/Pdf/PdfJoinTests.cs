/*
 * Builds blank PDFs with PdfSharp in a fresh temporary folder, then runs them through the PrivaVia
 * join, page count and page extract utilities and checks page counts, contents links and the error
 * raised for input that is not a PDF. Each test creates its own GUID-named folder or temporary
 * file and deletes it in a finally block, so runs do not see each other's files.
 */
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using PrivaVia.ErrorHandling;
using PrivaVia.Pdf.Common;
using PrivaVia.PdfGenerator.Server.Tools;
using Xunit;
using PdfUtility = PrivaVia.PdfSharp.Utility;

namespace PrivaVia.Tests.Pdf
{
    public class PdfJoinTests
    {
        /// <summary>
        /// Writes a PDF with the given number of empty pages to dir/name and returns that path, so
        /// each test controls exactly how many source pages go into a join.
        /// </summary>
        private static string MakePdf(string dir, string name, int pages)
        {
            var path = Path.Combine(dir, name);
            using var document = new PdfDocument();
            for (int i = 0; i < pages; i++) document.AddPage();
            document.Save(path);
            return path;
        }

        // Two PDFs joined with headers, page numbers and a table of contents, counted, then cut to
        // the preview's page limit (PreviewMaxPages is 2 in App.config) by PrivaVia.PdfGenerator's page extract.
        [Fact]
        public void JoinsWithTableOfContentsCountsAndExtractsPages()
        {
            // The GUID in "N" format gives a folder name of letters and digits only, unique to
            // this run.
            var dir = Path.Combine(Path.GetTempPath(), "pdfjoin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var files = PdfUtility.GetFilesToConcatenate(
                    new List<string> { MakePdf(dir, "a.pdf", 2), MakePdf(dir, "b.pdf", 1) },
                    new List<string> { "Letter A" }, new List<string> { "First", "Second" });
                using var output = new MemoryStream();
                PdfUtility.ConcatenatePDFFiles(files, output, out int pageCount, true, true, new List<string>(), null,
                    new PdfOverlayParameters(), new PdfOverlayParameters());
                var joined = output.ToArray();

                // The two sources have 2 + 1 = 3 pages, so the expected 4 counts one page that the
                // join adds for the table of contents.
                Assert.Equal(4, pageCount);
                Assert.Equal(4, PdfUtility.GetNumberOfPages(joined));

                string md5 = "unchanged";
                // The md5 value is passed by ref, and the later NotEqual check shows the extract
                // writes a new value into it; target receives the page limit it cut to.
                var preview = PdfPageExtract.ExtractPagesForPreview(joined, ref md5, null, out int target, true, true);
                Assert.Equal(2, target);
                Assert.Equal(2, PdfUtility.GetNumberOfPages(preview));
                Assert.NotEqual("unchanged", md5);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // 22 bookmarks and the contents' own line fill more than the first contents page, so a
        // second one is inserted and every link points two pages on.
        [Fact]
        public void A_table_of_contents_over_two_pages_links_past_both()
        {
            var dir = Path.Combine(Path.GetTempPath(), "pdfjoin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var files = PdfUtility.GetFilesToConcatenate(
                    Enumerable.Range(0, 22).Select(i => MakePdf(dir, i + ".pdf", 1)).ToList(), null,
                    Enumerable.Range(0, 22).Select(i => "Letter " + i).ToList());
                using var output = new MemoryStream();
                PdfUtility.ConcatenatePDFFiles(files, output, out int pageCount, false, true, new List<string>(), null,
                    null, new PdfOverlayParameters());

                using var joined = PdfReader.Open(output, PdfDocumentOpenMode.Import);
                Assert.Equal(24, pageCount);
                // The first annotation on the first contents page is read as a link, and element 0
                // of its /Dest array is the reference to the page it jumps to.
                var firstLink = joined.Pages[0].Annotations[0].Elements.GetArray("/Dest").Elements[0] as PdfReference;
                // With two contents pages at indexes 0 and 1, the first letter starts at index 2,
                // which is 22 + 2 = 24 pages in all.
                Assert.Equal(joined.Pages[2].Reference.ObjectNumber, firstLink.ObjectNumber);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Extracting_pages_from_a_file_that_is_no_pdf_reports_it_as_malformed()
        {
            var input = Path.GetTempFileName();
            File.WriteAllText(input, "no pdf");
            try
            {
                // The input holds plain text, so the extract fails and must surface as
                // MalformedPdfException rather than a raw parser error.
                Assert.Throws<MalformedPdfException>(() => PdfUtility.ExtractPDFPages(input, input + ".pdf", 0, 1));
            }
            finally
            {
                File.Delete(input);
            }
        }
    }
}
