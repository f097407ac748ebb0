/*
 * Reports the suggestion service's settings: a SuggestionMode for each of the receiver, party,
 * case and chat participant suggestion kinds, the case ranking mode, and numeric ranking and
 * cache-delay values with a ranking start date.
 */
using System;

namespace PrivaVia.Product.F2.Common.SuggestionService
{
    public class SuggestionServicePongDTO
    {
        public SuggestionMode ReceiverSuggestionsMode { get; set; }
        public SuggestionMode PartySuggestionsMode { get; set; }
        public SuggestionMode CaseSuggestionsMode { get; set; }
        public SuggestionMode ChatParticipantSuggestionsMode { get; set; }
        public CaseSuggestionRankingMode CaseSuggestionsRankingMode { get; set; }
        public int DelayForInitialCachePopulatingInSec { get; set; }
        public int SuggestionRankingAlgorithmFactor { get; set; }
        public DateTime SuggestionRankingAlgorithmStartDate { get; set; }
    }
}
