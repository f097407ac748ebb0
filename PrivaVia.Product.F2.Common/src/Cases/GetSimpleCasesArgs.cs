/*
 * Lists the case node ids to look up, together with a MaxResults count.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class GetSimpleCasesArgs
    {
        public List<long> CaseNodeIds { get; set; }
        public int MaxResults { get; set; }
    }
}
