/*
 * Describes one suggested case: its node, when and how often it was used or corresponded on, and
 * the case itself as a SimpleCase.
 */
using System;

namespace PrivaVia.Product.F2.Common.SuggestionService
{
    public class CaseSuggestionDTO
    {
        public long NodeId { get; set; }
        public DateTime LastUsed { get; set; }
        public int NumberOfTimesUsed { get; set; }
        public DateTime LastCorrespondance { get; set; }
        public int NumberOfCorrespondances { get; set; }
        public SimpleCase SimpleCase { get; set; }
    }
}
