/*
 * Holds one table-of-contents entry: the bookmark title, the output page number where its file
 * starts, and its nesting level.
 */
using System.Linq.Expressions;

namespace PrivaVia.PdfSharp
{
    public class TableOfContentsItem
    {
        public TableOfContentsItem(string title, int pageNumber, int level)
        {
            Title = title;
            PageNumber = pageNumber;
            BookmarkLevel = level;
        }

        public string Title { get; set; }

        public int PageNumber { get; set; }

        public int BookmarkLevel { get; set; }
    }

}
