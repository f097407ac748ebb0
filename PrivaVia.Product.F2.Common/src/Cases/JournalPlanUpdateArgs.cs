/*
 * Groups an optional journal plan code, a list of action code values and an optional disposal
 * code.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class JournalPlanUpdateArgs
    {
        public int? JournalPlanCode { get; set; }
        public List<int> ActionCodeValues { get; set; }
        public int? DisposalCode { get; set; }
    }
}
