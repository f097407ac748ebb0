/*
 * Minimal party suggestion holding only a document id and its title.
 */
namespace PrivaVia.Product.F2.Common.SuggestionService
{
    public class SimplePartySuggestion
    {
        public int DocId { get; set; }
        public string DocTitle { get; set; }
    }
}
