/*
 * Response holding suggested involved parties, plus the inherited error message.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.SuggestionService
{
    public class PartySuggestionsDTO : SuggestionBaseDTO
    {
        public List<PartySuggestionDTO> SuggestedInvolvedParties { get; set; }
    }
}
