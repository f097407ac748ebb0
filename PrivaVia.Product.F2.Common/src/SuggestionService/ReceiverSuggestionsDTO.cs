/*
 * Response holding suggested receivers as party suggestions, plus the inherited error message.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.SuggestionService
{

    public class ReceiverSuggestionsDTO : SuggestionBaseDTO
    {
        public List<PartySuggestionDTO> SuggestedReceivers { get; set; }
    }
}
