/*
 * Checks iTextPdfConcatenator joining PDF files made with PdfSharp, read back with iTextSharp's
 * PdfReader. One test runs the begin, insert and end steps. It joins two documents, puts a header
 * text on each one's first page, and inserts a narrower front page first. The other sends a
 * malformed input to ErrorHandler and joins the PDF it returns in its place. Each test works in
 * its own temp folder, which is deleted afterwards.
 */
using System.IO;
using PdfReader = iTextSharp.text.pdf.PdfReader;
using PdfSharp.Pdf;
using PrivaVia.iText.Base;
using PrivaVia.Pdf.Common;
using Xunit;
using Path = System.IO.Path;
using System.Text;

namespace PrivaVia.Tests.Pdf
{
    public class ITextConcatenatorTests
    {
        /// <summary>
        /// Writes a PDF of blank pages with the given width in points (595 by default) and returns
        /// its path.
        /// </summary>
        private static string MakePdf(string dir, string name, int pages, double width = 595)
        {
            var path = Path.Combine(dir, name);
            using var document = new PdfDocument();
            for (int i = 0; i < pages; i++) document.AddPage().Width = width;
            document.Save(path);
            return path;
        }

        /// <summary>
        /// A page's content stream read as ASCII, searched for the header text.
        /// </summary>
        private static string PageText(PdfReader reader, int page) => Encoding.ASCII.GetString(reader.GetPageContent(page));

        // The dossier PDF's iText engine: the documents joined, each with its header on its first
        // page, and the front page put before them.
        [Fact]
        public void JoinsDocumentsWithHeadersAndPutsTheFrontPageFirst()
        {
            var dir = Path.Combine(Path.GetTempPath(), "itextjoin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var result = Path.Combine(dir, "dossier.pdf");
                var concatenator = new iTextPdfConcatenator();
                // Headers pair with files by order, so a.pdf gets the first and b.pdf the second.
                concatenator.BeginConcatPDFFiles(new[] { MakePdf(dir, "a.pdf", 2), MakePdf(dir, "b.pdf", 1) }, result,
                    new PdfOverlayParameters(PdfFont.Arial), new[] { "Letter to the council", "Reply" });
                // Inserted at position 1 between the begin and end steps. The result has 2 + 1 + 1
                // = 4 pages, with the 300-wide front page first.
                concatenator.InsertDocument(MakePdf(dir, "front.pdf", 1, 300), 1);
                concatenator.EndConcatPDFFiles();

                var reader = new PdfReader(result);
                Assert.Equal(4, reader.NumberOfPages);
                Assert.Equal(300, reader.GetPageSize(1).Width, 0);
                // Page 2 is a.pdf's first page and carries its header, page 3 is a.pdf's second
                // page without it, and page 4 is b.pdf with Reply.
                Assert.Contains("Letter to the council", PageText(reader, 2));
                Assert.DoesNotContain("Letter to the council", PageText(reader, 3));
                Assert.Contains("Reply", PageText(reader, 4));
                reader.Close();
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // A file that is no PDF goes to ErrorHandler, whose replacement is joined in its place.
        [Fact]
        public void AMalformedFileIsReplacedByWhatTheErrorHandlerGives()
        {
            var dir = Path.Combine(Path.GetTempPath(), "itextjoin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var broken = Path.Combine(dir, "broken.pdf");
                File.WriteAllText(broken, "not a pdf");
                var notice = MakePdf(dir, "notice.pdf", 3);
                var concatenator = new iTextPdfConcatenator();
                string failed = null;
                // The handler gets the failing file, its header and the error, and returns the
                // path of a PDF to join instead. It returns null for any error other than
                // MalformedPDFException.
                concatenator.ErrorHandler += (file, header, error) => { failed = file; return error is MalformedPDFException ? notice : null; };
                var result = Path.Combine(dir, "dossier.pdf");
                // No headers are given. The one-page a.pdf plus the three-page notice joined for
                // broken.pdf makes 4 pages.
                concatenator.ConcatPDFFiles(new[] { MakePdf(dir, "a.pdf", 1), broken }, result, new PdfOverlayParameters(), new string[0]);

                Assert.Equal(broken, failed);
                var reader = new PdfReader(result);
                Assert.Equal(4, reader.NumberOfPages);
                reader.Close();
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
