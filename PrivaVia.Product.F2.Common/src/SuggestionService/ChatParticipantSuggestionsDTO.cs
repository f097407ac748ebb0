/*
 * Response holding suggested chat participants as party suggestions, plus the inherited error
 * message.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.SuggestionService
{
    public class ChatParticipantSuggestionsDTO : SuggestionBaseDTO
    {
        public List<PartySuggestionDTO> SuggestedChatParticipants { get; set; }
    }
}
