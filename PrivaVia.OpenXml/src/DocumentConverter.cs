/*
 * Opens the named Word file through WordprocessingDocumentUtility and, if it is a template,
 * changes its type to a regular document before it is disposed.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml;

namespace PrivaVia.OpenXml
{
    public class DocumentConverter
    {
        public static void ConvertDotxDocumentToDocx(string filename)
        {
            using var document = WordprocessingDocumentUtility.OpenAndRewriteHyperlinks(filename);
            // Files that are not templates keep their type unchanged.
            if (document.DocumentType == WordprocessingDocumentType.Template)
                document.ChangeDocumentType(WordprocessingDocumentType.Document);
        }
    }
}
