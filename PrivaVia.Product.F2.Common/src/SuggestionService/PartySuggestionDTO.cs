/*
 * Describes one suggested party by doc id, last-use time and use count, together with its registry
 * party record.
 */
using System;

namespace PrivaVia.Product.F2.Common.SuggestionService
{
    public class PartySuggestionDTO
    {
        public int DocId { get; set; }
        public DateTime LastUsed { get; set; }
        public int NumberOfTimesUsed { get; set; }
        public EsdhParty RegistryParty { get; set; }
    }
}
