/*
 * Wraps a list of link suggestions; its only constructor stores the list as given.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Links
{
    public class GetLinkSuggestionsDTO
    {
        public List<GetLinkSuggestionDTO> Suggestions { get; set; }

        public GetLinkSuggestionsDTO(List<GetLinkSuggestionDTO> suggestions)
        {
            Suggestions = suggestions;
        }
    }
}
