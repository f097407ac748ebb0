/*
 * Suggested title and keywords offered when a new case is created.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class SuggestionsForNewCase
    {
        public string Title { get; set; }

        public List<KeyWord> Keywords { get; set; }
    }
}
