/*
 * One input PDF to merge: its path, optional page header text, and its bookmark title and nesting
 * level.
 */
using System.Linq.Expressions;

namespace PrivaVia.PdfSharp
{
    public class FileToConcatenate
    {
        public string FilePath { get; set; }
        public string HeaderText { get; set; }
        public string BookmarkTitle { get; set; }
        public int BookmarkLevel { get; set; }
    }
}
