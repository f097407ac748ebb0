/*
 * Case suggestion response: the suggested cases plus links pairing dossiers with cases, alongside
 * the inherited error message.
 */
using System.Collections.Generic;
using PrivaVia.Linq;

namespace PrivaVia.Product.F2.Common.SuggestionService
{
    public class CaseSuggestionsDTO : SuggestionBaseDTO
    {
        public List<CaseSuggestionDTO> SuggestedCases { get; set; }
        public List<CorrespondanceDossierDTO> CorrespondanceDossiers { get; set; }
    }
}
