using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using PrivaVia.Pdf.Common;

namespace PrivaVia.iText.Base
{
    /// <summary>
    /// Joins PDF files into one with iText, stamping text overlays (such as a header on each
    /// file's first page) on the pages. Between BeginConcatPDFFiles and EndConcatPDFFiles further
    /// files can be appended or inserted at a page position. A file that cannot be opened goes to
    /// ErrorHandler, which may give a file to use in its place.
    /// </summary>
    public class iTextPdfConcatenator
    {
        /// <summary> (file, its header text, the error) gives a replacement file, or null to let the error through. </summary>
        public event Func<string, string, Exception, string> ErrorHandler;

        private class Part
        {
            public byte[] Content;
            public int? InsertAtPage;
        }

        private readonly List<Part> parts = new List<Part>();
        private string destinationPath;

        public void ConcatPDFFiles(IEnumerable<string> files, string destinationFilePath, PdfOverlayParameters headerParameters, IEnumerable<string> headerTexts)
        {
            BeginConcatPDFFiles(files, destinationFilePath, headerParameters, headerTexts);
            EndConcatPDFFiles();
        }

        /// <summary> Starts the result with the files, each with its header text (by position) on its first page. </summary>
        public void BeginConcatPDFFiles(IEnumerable<string> files, string destinationFilePath, PdfOverlayParameters headerParameters, IEnumerable<string> headerTexts)
        {
            parts.Clear();
            destinationPath = destinationFilePath;
            var headers = (headerTexts ?? Enumerable.Empty<string>()).ToList();
            var index = 0;
            foreach (var file in files)
            {
                var header = index < headers.Count ? headers[index] : null;
                index++;
                AppendDocument(file, new PdfPostProcessingParameters(header, headerParameters), header);
            }
        }

        public void AppendDocument(string file, PdfPostProcessingParameters parameters) => AppendDocument(file, parameters, null);

        private void AppendDocument(string file, PdfPostProcessingParameters parameters, string header) =>
            parts.Add(new Part { Content = Stamp(file, parameters ?? new PdfPostProcessingParameters(), header) });

        /// <summary> Puts the file's pages before page pageNumber (1-based) of the result. </summary>
        public void InsertDocument(string file, int pageNumber) =>
            parts.Add(new Part { Content = Stamp(file, new PdfPostProcessingParameters(), null), InsertAtPage = pageNumber });

        public void EndConcatPDFFiles()
        {
            var pages = new List<(PdfReader reader, int page)>();
            var readers = parts.Select(p => new PdfReader(p.Content)).ToList();
            for (var i = 0; i < parts.Count; i++)
            {
                if (parts[i].InsertAtPage != null)
                    continue;
                pages.AddRange(Enumerable.Range(1, readers[i].NumberOfPages).Select(n => (readers[i], n)));
            }
            // Inserted files go in the order given, each before the page it names at that time.
            for (var i = 0; i < parts.Count; i++)
            {
                if (parts[i].InsertAtPage == null)
                    continue;
                var at = Math.Max(0, Math.Min(pages.Count, parts[i].InsertAtPage.Value - 1));
                pages.InsertRange(at, Enumerable.Range(1, readers[i].NumberOfPages).Select(n => (readers[i], n)));
            }
            using (var output = new FileStream(destinationPath, FileMode.Create, FileAccess.Write))
            {
                var document = new Document();
                var copy = new PdfCopy(document, output);
                document.Open();
                foreach (var (reader, page) in pages)
                    copy.AddPage(copy.GetImportedPage(reader, page));
                document.Close();
            }
            readers.ForEach(r => r.Close());
            parts.Clear();
        }

        /// <summary> The file with the parameters' overlays stamped on its pages. </summary>
        private byte[] Stamp(string file, PdfPostProcessingParameters parameters, string header)
        {
            PdfReader reader;
            try
            {
                reader = Utility.Open(() => new PdfReader(file));
            }
            catch (Exception e) when (e is MalformedPDFException || e is ErrorHandling.PasswordProtectedPDFException)
            {
                var replacement = ErrorHandler?.Invoke(file, header, e);
                if (replacement == null)
                    throw;
                reader = Utility.Open(() => new PdfReader(replacement));
            }
            using (var output = new MemoryStream())
            {
                var stamper = new PdfStamper(reader, output);
                for (var page = 1; page <= reader.NumberOfPages; page++)
                    foreach (var (text, overlay) in parameters.GetOverlaysForPage(page))
                        DrawOverlay(stamper.GetOverContent(page), reader.GetPageSizeWithRotation(page), text, overlay);
                stamper.Close();
                reader.Close();
                return output.ToArray();
            }
        }

        private static void DrawOverlay(PdfContentByte canvas, Rectangle pageSize, string text, PdfOverlayParameters overlay)
        {
            if (string.IsNullOrEmpty(text) || overlay == null)
                return;
            var formatting = overlay.Formatting;
            var font = FontFactory.GetFont(ToFontName(formatting.Font), formatting.FontSize, ToStyle(formatting.Font, formatting.FontStyle),
                new BaseColor(formatting.TextColor.R, formatting.TextColor.G, formatting.TextColor.B));
            var top = overlay.TextPositioning <= PdfTextPositioning.TopRight;
            var alignment = overlay.TextPositioning == PdfTextPositioning.TopCenter || overlay.TextPositioning == PdfTextPositioning.BottomCenter ? Element.ALIGN_CENTER
                : overlay.TextPositioning == PdfTextPositioning.TopRight || overlay.TextPositioning == PdfTextPositioning.BottomRight ? Element.ALIGN_RIGHT
                : Element.ALIGN_LEFT;
            var left = pageSize.Left + overlay.LeftMargin;
            var right = pageSize.Right - overlay.RightMargin;
            var height = formatting.FontSize * 1.5f;
            var lower = top ? pageSize.Top - overlay.TopMargin - height : pageSize.Bottom + overlay.BottomMargin;
            var background = new Rectangle(left, lower, right, lower + height)
            {
                BackgroundColor = new BaseColor(formatting.BackgroundColor.R, formatting.BackgroundColor.G, formatting.BackgroundColor.B)
            };
            canvas.Rectangle(background);
            var column = new ColumnText(canvas);
            column.SetSimpleColumn(new Phrase(text, font), left, lower, right, lower + height, formatting.FontSize * 1.2f, alignment);
            column.Go();
        }

        /// <summary> The font's family; its bold and italic come through the style. </summary>
        private static string ToFontName(Pdf.Common.PdfFont font) =>
            font.ToString().StartsWith("Courier") ? FontFactory.COURIER : font.ToString().StartsWith("Times") ? FontFactory.TIMES_ROMAN : FontFactory.HELVETICA;

        /// <summary> PdfFontStyle's flags have iText's font style values; a bold or italic font adds its own. </summary>
        private static int ToStyle(Pdf.Common.PdfFont font, PdfFontStyle style) =>
            (int)style | (font.ToString().Contains("Bold") ? Font.BOLD : 0) | (font.ToString().Contains("Italic") || font.ToString().Contains("Oblique") ? Font.ITALIC : 0);
    }
}
