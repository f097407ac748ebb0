using System.IO;
using PdfSharp.Pdf;
using PrivaVia.Pdf.Common;
using PrivaVia.PdfGenerator.Server.Tools;
using Xunit;
using PdfUtility = PrivaVia.PdfSharp.Utility;

namespace PrivaVia.Tests.Pdf
{
    public class PdfJoinTests
    {
        private static string MakePdf(string dir, string name, int pages)
        {
            var path = Path.Combine(dir, name);
            using var document = new PdfDocument();
            for (int i = 0; i < pages; i++) document.AddPage();
            document.Save(path);
            return path;
        }

        // Two PDFs joined with headers, page numbers and a table of contents, counted, then cut to
        // the preview's page limit (PreviewMaxPages is 2 in App.config) by 046's page extract.
        [Fact]
        public void JoinsWithTableOfContentsCountsAndExtractsPages()
        {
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

                Assert.Equal(4, pageCount);
                Assert.Equal(4, PdfUtility.GetNumberOfPages(joined));

                string md5 = "unchanged";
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
    }
}
