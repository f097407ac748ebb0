using System.Collections.Generic;
using PrivaVia.Windows.FileHandling;

namespace PrivaVia.PdfSharp.Wrapping
{
    /// <summary>
    /// Concatenates PDF files, in the order given, into one file.
    /// </summary>
    public class PdfConcatenator
    {
        public void ConcatenatePDFFiles(List<string> pdfFiles, string outputFilePath) =>
            Utility.ConcatenatePDFFiles(Utility.GetFilesToConcatenate(pdfFiles), outputFilePath);

        /// <summary>
        /// The titles become the bookmarks of the files, one a file.
        /// </summary>
        public void ConcatenatePDFFiles(TemporaryFile outputFile, List<string> pdfFiles, List<string> titles) =>
            Utility.ConcatenatePDFFiles(Utility.GetFilesToConcatenate(pdfFiles, bookmarkTitles: titles), outputFile.FilePath);
    }
}
