/*
 * Merges PDF files into one document with PDFsharp. Each file's pages can be stamped with a black
 * header bar, its first page bookmarked at a chosen depth, and the result can get a
 * table-of-contents section at the front and page numbers; it also counts and extracts pages.
 * Concatenation goes through ConcatenatePDFFilesHelper and OpenAndAddPage, which open each input
 * through an optional errorHandling callback, copy its pages with headers, and record bookmarks in
 * a dictionary keyed by outline object number for the TOC step. Open failures are logged and
 * rethrown as PasswordProtectedPDFException or MalformedPdfException, which the callbacks built by
 * the public overloads catch. The TOC must be built before page numbers are drawn so that TOC
 * pages are numbered too.
 */
using PrivaVia.Pdf.Common;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Fonts;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using PrivaVia.ErrorHandling;
using PrivaVia.Functional;
using PrivaVia.Log;
using PrivaVia.Utility;

namespace PrivaVia.PdfSharp
{
    public class Utility
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Utility));
        /// <summary>
        /// Localizer delegate, used here for the table-of-contents heading.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public static int UnsupportedPDFPageCount = -42000;
        private static readonly int LongBookmarkTitleBuffer = 5;

        static Utility()
        {
            // Off Windows PDFsharp has no fonts of its own to draw headers, page numbers and the TOC with.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT && GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new FontconfigFontResolver();
        }

        /// <summary>
        /// Any exception, including the password and malformed ones, becomes -1; null or empty
        /// content still yields 0 through GetNumberOfPages.
        /// </summary>
        public static int GetNumberOfPagesWithErrorHandling(byte[] content)
        {
            try
            {
                return GetNumberOfPages(content);
            }
            catch (Exception)
            {
                return -1;
            }
        }
        
        public static int GetNumberOfPages(byte[] content)
        {
            // Empty input counts as zero pages instead of an unreadable PDF, so it never reaches
            // PdfReader.
            if (null == content || 0 == content.Length)
            {
                Logger.Debug($"No content or null content given to {nameof(GetNumberOfPages)}(byte[] content). Method returns pagecount = 0");
                return 0;
            }
            using Stream stream = new MemoryStream(content);
            // The memory stream is disposed when this method returns, after the page count has
            // been read.
            return GetNumberOfPages(stream);
        }

        public static int GetNumberOfPagesWithErrorHandling(string filePath)
        {
            try
            {
                return GetNumberOfPages(filePath);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Import mode is the mode PDFsharp requires for a document whose pages are copied into
        /// another; read failures come out as one of the two exception types from
        /// LogAndThrowException.
        /// </summary>
        public static int GetNumberOfPages(string filepath)
        {
            using PdfDocument document =
                OpenWithErrorHandling(() => PdfReader.Open(filepath, PdfDocumentOpenMode.Import));
            return document?.PageCount ?? -1;
        }

        public static int GetNumberOfPages(Stream stream)
        {
            using PdfDocument document =
                OpenWithErrorHandling(() => PdfReader.Open(stream, PdfDocumentOpenMode.Import));
            return document?.PageCount ?? -1;
        }

        /// <summary>Extracts pages from pdf into a new file</summary>
        /// <param name="inputFilePath">file to extract pages from</param>
        /// <param name="outputFilePath">path to where new pdf file should be created</param>
        /// <param name="fromPage">start page</param>
        /// <param name="toPage">end page</param>
        public static void ExtractPDFPages(string inputFilePath, string outputFilePath, int fromPage, int toPage)
        {
            // Page indexes are zero-based and toPage is exclusive; indexes past the end of the
            // input are skipped instead of failing. Example: fromPage 2 and toPage 5 on a 4-page
            // file copy indexes 2 and 3, the third and fourth pages.
            using var outputDocument = new PdfDocument();
            using PdfDocument inputDocument = OpenPdfWithErrorHandling(inputFilePath);

            var pagesInInput = inputDocument.Pages.Count;

            for (var pageIndex = fromPage; pageIndex < toPage; pageIndex++)
            {
                if (pageIndex < pagesInInput)
                    outputDocument.AddPage(inputDocument.Pages[pageIndex]);
            }

            outputDocument.Save(outputFilePath);
        }

        public static PdfDocument OpenPdfWithErrorHandling(string filepath)
        {
            return OpenWithErrorHandling(() =>
                PdfReader.Open(filepath, PdfDocumentOpenMode.Import));
        }

        /// <summary>
        /// Pairs each path with the header text and bookmark title at the same position. The
        /// optional lists may be null or shorter, leaving those fields null, which later means no
        /// header drawn and no bookmark made; BookmarkLevel stays 0, so bookmarks are top level.
        /// </summary>
        public static List<FileToConcatenate> GetFilesToConcatenate(List<string> filePaths, List<string> headerTexts = null, List<string> bookmarkTitles = null)
        {
            var result = new List<FileToConcatenate>();

            for (var i = 0; i < filePaths.Count; i++)
            {
                var fileToConcatenate = new FileToConcatenate()
                {
                    FilePath = filePaths[i],
                };

                if(headerTexts.IsNotNull() && i < headerTexts.Count)
                    fileToConcatenate.HeaderText = headerTexts[i];

                if(bookmarkTitles.IsNotNull() && i < bookmarkTitles.Count)
                    fileToConcatenate.BookmarkTitle = bookmarkTitles[i];

                result.Add(fileToConcatenate);
            }

            return result;
        }

        public static void ConcatenatePDFFiles(List<FileToConcatenate> filePathsToConcatenate, string outputFilePath, 
            PdfOverlayParameters headerOverlayParams = null,
            Func<string, string, Func<PdfDocument>, PdfDocument> errorHandling = null)
        {
            // The merged document is saved to the path and disposed here; no outline dictionary is
            // collected because no TOC is built.
            using var document = ConcatenatePDFFilesHelper(filePathsToConcatenate, headerOverlayParams, errorHandling);
            document.Save(outputFilePath);
        }

        public static void ConcatenatePDFFiles(List<FileToConcatenate> filePathsToConcatenate, Stream outputStream, out int pageCount, bool addPageNumbers, bool createTOC,
            List<string> filesToDelete,
            Func<PasswordProtectedPDFException, string, string, ActOnPasswordProtectedPdfResult> actOnPasswordProtectedPDF,
            PdfOverlayParameters headerOverlayParams = null, PdfOverlayParameters pageOverlayParams = null)
        {
            // For a password-protected input, the caller's callback returns replacement files and
            // a temp path. These are concatenated into that temp file with the same header
            // settings, the path is queued in filesToDelete for the caller to remove, and the temp
            // file is opened in place of the original. Malformed PDFs are not caught here, so they
            // abort the whole concatenation.
            var errorHandling = (Func<string, string, Func<PdfDocument>, PdfDocument>)((filePath, headerText, openPdf) =>
            {
                try
                {
                    return openPdf();
                }
                catch (PasswordProtectedPDFException exception)
                {
                    var actOnPasswordProtectedPdfResult = actOnPasswordProtectedPDF(exception, filePath, headerText);
                    ConcatenatePDFFiles(actOnPasswordProtectedPdfResult.PasswordProtectedFilesToConcatenate, actOnPasswordProtectedPdfResult.TempFilePath, headerOverlayParams);
                    filesToDelete.Add(actOnPasswordProtectedPdfResult.TempFilePath);
                    return OpenPdfWithErrorHandling(actOnPasswordProtectedPdfResult.TempFilePath);
                }
            });
            // Filled by AddBookmark during concatenation; values hold the output page number
            // counted before any TOC page exists.
            var outlinesWithPageNumbers = new Dictionary<int, TableOfContentsItem>();
            using var document = ConcatenatePDFFilesHelper(filePathsToConcatenate, headerOverlayParams, errorHandling, outlinesWithPageNumbers);
            
            // Order matters: the TOC inserts its pages at the front first, so numbering afterwards
            // counts them and pageCount includes them. Both steps read pageOverlayParams, so it
            // must be non-null when either flag is set.
            if (createTOC)
                CreateAndAddTOC(document, pageOverlayParams, outlinesWithPageNumbers);

            if (addPageNumbers)
                AddPageNumbers(document, pageOverlayParams);
            pageCount = document.PageCount;
            document.Save(outputStream);
        }

        /// <summary> Concatenates PDFs which are returned as a Byte Array </summary>
        /// <remarks> Use case for input: http file path link, byte array got from HTTP request response. 
        ///                               Do not use for separate downloaded pdf files </remarks>
        public static byte[] ConcatenatePDFFiles(List<FileToConcatenate> filePathsToConcatenate,
            PdfOverlayParameters headerOverlayParams = null,
            Func<string, string, Func<PdfDocument>, PdfDocument> errorHandling = null)
        {
            // The whole merged PDF is serialized into memory and returned as a byte array.
            using var document = ConcatenatePDFFilesHelper(filePathsToConcatenate, headerOverlayParams, errorHandling);
            using var stream = new MemoryStream();
            document.Save(stream);
            return stream.ToArray();
        }

        public static void ConcatenateWithPasswordProtectedPDFHandling(string finalPath, List<FileToConcatenate> filesToConcatenate, List<string> filesToDelete, [AllowNull] Action<MalformedPdfException, string> actOnMalformedPdf,
            Func<PasswordProtectedPDFException, string, string, ActOnPasswordProtectedPdfResult> actOnPasswordProtectedPDF, PdfOverlayParameters headerParameters)
        {
            // Unlike the stream overload, a malformed input is reported to actOnMalformedPdf if
            // one is given and yields null, which OpenAndAddPage treats as a file to skip, so the
            // remaining files still concatenate.
            var errorHandling = (Func<string, string, Func<PdfDocument>, PdfDocument>)((filePath, headerText, openPdf) =>
            {
                try
                {
                    return openPdf();
                }
                catch (MalformedPdfException exception)
                {
                    actOnMalformedPdf?.Invoke(exception, filePath);
                    return null;
                }
                catch (PasswordProtectedPDFException exception)
                {
                    var actOnPasswordProtectedPdfResult = actOnPasswordProtectedPDF(exception, filePath, headerText);
                    ConcatenatePDFFiles(actOnPasswordProtectedPdfResult.PasswordProtectedFilesToConcatenate, actOnPasswordProtectedPdfResult.TempFilePath, headerParameters);
                    filesToDelete.Add(actOnPasswordProtectedPdfResult.TempFilePath);
                    return OpenPdfWithErrorHandling(actOnPasswordProtectedPdfResult.TempFilePath);
                }
            });

            ConcatenatePDFFiles(filesToConcatenate, finalPath, headerParameters, errorHandling);
        }

        private static PdfDocument ConcatenatePDFFilesHelper(
            List<FileToConcatenate> filePathsToConcatenate,
            PdfOverlayParameters headerOverlayParams,
            Func<string, string, Func<PdfDocument>, PdfDocument> errorHandling,
            Dictionary<int, TableOfContentsItem> outlinesWithPageNumbers = null)
        {
            // The caller owns and must dispose the returned document; files are added in list
            // order.
            var outputDocument = new PdfDocument();

            int fileIndex = 0;
            foreach (var file in filePathsToConcatenate)
            {
                OpenAndAddPage(outputDocument, file, fileIndex, headerOverlayParams, errorHandling, outlinesWithPageNumbers);
                fileIndex++;
            }

            return outputDocument;
        }

        private static void OpenAndAddPage(PdfDocument outputDocument, FileToConcatenate file, int fileIndex, 
            PdfOverlayParameters headerOverlayParams,
            Func<string, string, Func<PdfDocument>, PdfDocument> errorHandling, 
            Dictionary<int, TableOfContentsItem> outlinesWithPageNumbers)
        {
            // Both paths open in Import mode; the callback receives the open call as a function so
            // it can wrap it in its own try/catch and return a different document.
            PdfDocument inputDocument = errorHandling != null
                ? errorHandling(file.FilePath, file.HeaderText, () => OpenWithErrorHandling(() => PdfReader.Open(file.FilePath, PdfDocumentOpenMode.Import)))
                : OpenWithErrorHandling(() => PdfReader.Open(file.FilePath, PdfDocumentOpenMode.Import));

            //This happens in case of a malformed PDF or fails to open the file
            if (inputDocument.IsNull()) return;
            
            int count = inputDocument.PageCount;
            //process first page differently than following pages
            for (var index = 0; index < count; index++)
            {
                var page = AddPage(outputDocument, inputDocument, index, fileIndex, file, headerOverlayParams);
                // Only the first page of each file is bookmarked, so each bookmark points to where
                // that file starts in the output.
                if (index == 0)
                    AddBookmark(outputDocument, page, file.BookmarkTitle, outlinesWithPageNumbers, file.BookmarkLevel);
            }
        }

        /// <summary>Adds the page to the output document.</summary>
        /// <param name="outputDocument">The output document.</param>
        /// <param name="inputDocument">The input document.</param>
        /// <param name="index">The index.</param>
        /// <param name="fileIndex">Index of the file.</param>
        /// <param name="file">The file.</param>
        /// <param name="headerOverlayParams">The header overlay parameters.</param>
        private static PdfPage AddPage(PdfDocument outputDocument, PdfDocument inputDocument, int index, int fileIndex, FileToConcatenate file,
            [AllowNull] PdfOverlayParameters headerOverlayParams = null)
        {
            PdfPage page = inputDocument.Pages[index];
            // The header is drawn on the page returned by AddPage, the one now in the output
            // document.
            PdfPage newPage = outputDocument.AddPage(page);
            AddHeader(newPage, file.HeaderText, headerOverlayParams);
            return newPage;
        }

        private static double HeaderXPadding => 30d;

        /// <summary>Adds a header in the top left corner of the page</summary>
        /// <param name="page">to draw on</param>
        /// <param name="headerText">text to add</param>
        private static void AddHeader(PdfPage page, [AllowNull] string headerText, [AllowNull] PdfOverlayParameters headerOverlayParams)
        {
            // Both the text and the overlay settings are needed; otherwise the page is left as is.
            if (headerText.IsNull() || headerOverlayParams == null)
                return;

            using var gfx = XGraphics.FromPdfPage(page);

            var font = new XFont(PdfFonts.GetString(headerOverlayParams.Formatting.Font), (double)headerOverlayParams.Formatting.FontSize, XFontStyleEx.Bold);
            var textSize = gfx.MeasureString(headerText, font);

            // The bar is capped at the page width minus 30 points on each side; on a 595-point
            // page, text measuring 600 points gets a 535-point bar, while the string itself is
            // drawn at full length.
            var maxWidth = gfx.PageSize.Width - (HeaderXPadding * 2d);
            var rectWidth = textSize.Width > maxWidth ? maxWidth : textSize.Width;
            int rectHeight = 15;
            // Black bar 15 points high at the top edge, with white bold text whose baseline sits
            // at y = 10 inside it.
            gfx.DrawRectangle(XBrushes.Black, HeaderXPadding, 0, rectWidth, rectHeight);

            gfx.DrawString(headerText, font, XBrushes.White, HeaderXPadding, 10);
        }

        private static void AddBookmark(PdfDocument outputDocument, PdfPage page,
            [AllowNull] string bookmarkTitle,
            [AllowNull] Dictionary<int, TableOfContentsItem> outlinesWithPageNumbers,
            int bookmarkLevel)
        {
            // Files without a title get neither an outline nor a TOC entry.
            if (bookmarkTitle.IsNull())
                return;
            
            var outline = AddOutline(outputDocument.Outlines, bookmarkTitle, page, bookmarkLevel);

            // PageCount right after a file's first page is added is that page's one-based number;
            // a file whose first page lands third is recorded as 3.
            if (outlinesWithPageNumbers.IsNotNull())
                outlinesWithPageNumbers[outline.Internals.ObjectNumber] = new TableOfContentsItem(outline.Title, outputDocument.PageCount, bookmarkLevel);
        }

        private static PdfOutline AddOutline(PdfOutlineCollection currentOutlines, string bookmarkTitle, PdfPage page, int bookmarkLevel)
        {
            // Each level descends into the children of the most recently added outline at the
            // current depth, staying at the current depth if there is none. Level 2 after
            // top-level A with child B adds under B; level 1 with no outlines yet becomes top
            // level.
            if (bookmarkLevel > 0)
                return AddOutline(currentOutlines.LastOrDefault()?.Outlines ?? currentOutlines, bookmarkTitle, page, bookmarkLevel - 1);
            return currentOutlines.Add(bookmarkTitle, page, true);
        }

        /// <summary>
        /// Layout of TOC rows: 22 per page, 30 points high, the first one below a 50-point top
        /// margin.
        /// </summary>
        private static int NumberOfOutlinesPerPage => 22;
        private static int BookmarkHeight => 30;
        private static int HeadingPaddingTop => 50;

        /// <summary>
        /// Create a Table of Content page at the start and add a clickable link using Outline with title and
        /// corresponding pageNumber.
        /// </summary>
        /// <param name="outputDocument">document to add outlines to</param>
        /// <param name="outlinesWithPageNumbers">title and page number information</param>
        private static void CreateAndAddTOC(PdfDocument outputDocument, 
            [AllowNull] PdfOverlayParameters pageOverlayParams, 
            Dictionary<int, TableOfContentsItem> outlinesWithPageNumbers)
        {
            // The TOC page and its own outline are inserted first; that outline has no dictionary
            // entry, so DrawLine leaves its row blank.
            PdfPage page = outputDocument.InsertPage(0);

            string title = _("Table of contents");
            outputDocument.Outlines.Insert(0, new PdfOutline(title, page));

            // 16-point heading font and 12-point entry font, both in the overlay's configured
            // font.
            var font = new XFont(PdfFonts.GetString(pageOverlayParams.Formatting.Font), 16, XFontStyleEx.Bold);
            var font2 = new XFont(PdfFonts.GetString(pageOverlayParams.Formatting.Font), 12, XFontStyleEx.Bold);

            double dotWordWidth;
            using (XGraphics gfx = XGraphics.FromPdfPage(page))
            {
                gfx.DrawString(title, font,
                    XBrushes.Black,
                    new XRect(0, HeadingPaddingTop, page.Width.Point, font.Height), XStringFormats.Center);

                // Width of one dot in the entry font, used to size the dot leaders.
                dotWordWidth = gfx.MeasureString(".", font2).Width;
            }

            int y = BookmarkHeight + HeadingPaddingTop;

            var outlines = outputDocument.Outlines.AsDepthFirstEnumerable(o => o.Outlines);
            int outlineIndex = 1;

            // Recorded page numbers only count the first TOC page, so shift them by the extra TOC pages.
            int extraTocPages = outlines.Count() / NumberOfOutlinesPerPage;
            // Example: 50 outlines give 50 / 22 = 2 extra TOC pages, so an entry recorded as page
            // 4 becomes 6. The count includes the TOC's own outline, matching the index used in
            // the loop below.
            foreach (var key in outlinesWithPageNumbers.Keys.ToList())
            {
                var item = outlinesWithPageNumbers[key];
                outlinesWithPageNumbers[key] = new TableOfContentsItem(item.Title, item.PageNumber + extraTocPages, item.BookmarkLevel);
            }

            foreach (var outline in outlines)
            {
                // A page is started whenever the running index hits a multiple of 22, so the first
                // TOC page holds 21 rows and later ones 22. Index 22 inserts a page at position 1
                // and index 44 at position 2, each right after the previous TOC page.
                if (outlineIndex % NumberOfOutlinesPerPage == 0)
                {
                    // Inserting TOC pages shifts content pages down; the recorded page numbers
                    // were shifted by the extra TOC page count above.
                    page = outputDocument.InsertPage(outlineIndex / NumberOfOutlinesPerPage);
                    y = BookmarkHeight + HeadingPaddingTop;
                }

                // y and the index advance even when DrawLine skips an outline, so a skipped
                // outline still takes up a row.
                DrawLine(outputDocument, page, outline, outlinesWithPageNumbers, font2, dotWordWidth, y);

                y += BookmarkHeight;
                outlineIndex++;
            }
        }

        private static int BookmarkWidth => 500;
        private static int BookmarkIndent => 20;
        private static int BookmarkLeftPadding => 20;

        private static void DrawLine(PdfDocument outputDocument, PdfPage page, PdfOutline outline, Dictionary<int, TableOfContentsItem> outlinesWithPageNumbers, XFont font, double dotWidth, int y)
        {
            if (!outlinesWithPageNumbers.ContainsKey(outline.Internals.ObjectNumber))
                return;

            var tocItem = outlinesWithPageNumbers[outline.Internals.ObjectNumber];
            // Indent grows 20 points per level on top of a 20-point margin: level 0 starts at 40,
            // level 2 at 80.
            int bookmarkLeftPadding = BookmarkIndent * (tocItem.BookmarkLevel + 1) + BookmarkLeftPadding;

            XRect rect = new XRect(bookmarkLeftPadding, y, BookmarkWidth, BookmarkHeight);

            using XGraphics gfx = XGraphics.FromPdfPage(page);
            var bookmarkLine = GetBookmarkLine(tocItem, gfx, font, bookmarkLeftPadding, dotWidth);

            gfx.DrawString(bookmarkLine, font,
                XBrushes.Black,
                rect, XStringFormats.CenterLeft);

            // The clickable area is the entry's rectangle converted to page coordinates; the
            // one-based target adds one for the first TOC page to the already shifted number.
            page.AddDocumentLink(new PdfRectangle(gfx.Transformer.WorldToDefaultPage(rect)), tocItem.PageNumber + 1);
        }

        private static string GetBookmarkLine(TableOfContentsItem tocItem, XGraphics gfx, XFont font, int levelIndentWidth, double dotWidth)
        {
            // The shown number is PageNumber + 1 for the first TOC page; remainingWidth is what is
            // left of the 500-point line after indent, title and number.
            var pageNumberTitleWidth = gfx.MeasureString(tocItem.Title + (tocItem.PageNumber + 1), font).Width;
            var remainingWidth = BookmarkWidth - (pageNumberTitleWidth + levelIndentWidth);

            string lineTitle = tocItem.Title;
            // An overlong title is cut using its average letter width. With indent 40 and title
            // plus number measuring 520, remaining is -60; with 5-point letters, round((520 - 60)
            // / 5) = 92 letters fit, 5 more are dropped as slack, leaving 87, and the widths are
            // measured again.
            if (remainingWidth < 0)
            {
                var completeTitleWidth = gfx.MeasureString(tocItem.Title, font);
                var titleLetterWidth = completeTitleWidth.Width / tocItem.Title.Length;
                var letterCountThatFit = ConvertAndRound((pageNumberTitleWidth + remainingWidth) / titleLetterWidth);
                lineTitle = lineTitle.Substring(0, letterCountThatFit - LongBookmarkTitleBuffer);
                pageNumberTitleWidth = gfx.MeasureString(lineTitle + (tocItem.PageNumber + 1), font).Width;
                remainingWidth = BookmarkWidth - (pageNumberTitleWidth + levelIndentWidth);
            }

            // Dots fill the remaining width, and a negative count is clamped to zero so no dots
            // are drawn.
            var dotCount = ConvertAndRound(remainingWidth / dotWidth);
            if (dotCount < 0) dotCount = 0;
            return lineTitle + new string('.', dotCount) + (tocItem.PageNumber + 1);
        }

        /// <summary>
        /// Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        private static int ConvertAndRound(double x) => Convert.ToInt32(Math.Round(x));

        /// <summary>
        /// Add a page number to each page.
        /// </summary>
        /// <param name="outputDocument">document to add page numbers to</param>
        private static void AddPageNumbers(PdfDocument outputDocument, PdfOverlayParameters pageOverlayParams)
        {
            // Numbers start at 1 and run over every page, including TOC pages when the TOC was
            // added first.
            var font = new XFont(PdfFonts.GetString(pageOverlayParams.Formatting.Font), 10, XFontStyleEx.Regular);

            var pageNumber = 1;

            foreach (var page in outputDocument.Pages)
            {
                DrawPageNumber(page, pageNumber, font, pageOverlayParams.TextPositioning);
                pageNumber++;
            }
        }

        private static void DrawPageNumber(PdfPage page, int pageNumber, XFont font, [AllowNull] PdfTextPositioning? numberPositioning)
        {
            using XGraphics gfx = XGraphics.FromPdfPage(page);
            var pageNumberText = pageNumber.ToString();
            // Width is rounded to whole points, the unit GetPageNumberRect works in.
            var textWidth = Convert.ToInt32(gfx.MeasureString(pageNumberText, font).Width);
            gfx.DrawString(pageNumberText, font, XBrushes.Black, GetPageNumberRect(page, numberPositioning, font.Height, textWidth), GetStringFormatsPosition(numberPositioning));
        }

        private static int PageNumberPadding => 25;

        private static XRect GetPageNumberRect(PdfPage page, [AllowNull] PdfTextPositioning? numberPositioning, int fontHeight, int pageNumberWidth)
        {
            var rect = new XRect()
            {
                Height = fontHeight
            };

            // Top puts the box 25 points below the top edge, anything else 25 points above the
            // bottom edge. Right aligns the box's right edge 25 points in, otherwise it starts 25
            // points in; centered boxes span the full page width from that x so the Center format
            // can place the text.
            if (numberPositioning.IsTop())
                rect.Y = PageNumberPadding;
            else
                rect.Y = page.Height.Point - fontHeight - PageNumberPadding;

            if (numberPositioning.IsRight())
                rect.X = page.Width.Point - pageNumberWidth - PageNumberPadding;
            else
                rect.X = PageNumberPadding;

            if (numberPositioning.IsCenter())
                rect.Width = page.Width.Point;
            else
                rect.Width = pageNumberWidth;
            
            return rect;
        }

        private static XStringFormat GetStringFormatsPosition([AllowNull] PdfTextPositioning? numberPositioning)
        {
            // Top with left or right maps to the top corners, and top-centre falls through to
            // Center. Otherwise left gives BottomLeft, centre gives Center, and anything else
            // gives BottomRight.
            if (numberPositioning.IsTop())
            {
                if (numberPositioning.IsLeft())
                    return XStringFormats.TopLeft;
                if (numberPositioning.IsRight())
                    return XStringFormats.TopRight;
            }

            if (numberPositioning.IsLeft())
                return XStringFormats.BottomLeft;
            if (numberPositioning.IsCenter())
                return XStringFormats.Center;
            return XStringFormats.BottomRight;
        }

        /// <summary>Opens the document via a function that handles error logging</summary>
        /// <param name="open">PdfDocument opening funciton</param>
        /// <returns>file in case of no exception and null in case of exception</returns>
        private static PdfDocument OpenWithErrorHandling(Func<PdfDocument> open)
        {
            // Failures leave this method as one of the two exceptions thrown by
            // LogAndThrowException.
            try
            {
                return open();
            }
            catch (Exception exception)
            {
                LogAndThrowException(exception);
            }
            
            return null;
        }

        private static void LogAndThrowException(Exception ex)
        {
            // Password protection is recognised only by this exact message text and logged as a
            // warning; any other message is logged as an error and treated as a malformed PDF.
            switch (ex.Message)
            {
                case "A password is required to open the PDF document.":
                    Logger.Warn(ex);
                    throw new PasswordProtectedPDFException(ex.Message, ex);
                default:
                    Logger.Error(ex);
                    throw new MalformedPdfException(ex.Message, ex);
            }
        }

        /// <summary>Contains a list of files to concatenate and the custom output file path</summary>
        public class ActOnPasswordProtectedPdfResult
        {
            /// <summary>
            /// Replacement inputs to merge in place of a protected file, and the temp file they are
            /// written to.
            /// </summary>
            public List<FileToConcatenate> PasswordProtectedFilesToConcatenate { get; set; }
            public string TempFilePath { get; set; }
        }
    }
}
