/*
 * Carries the node ids of the cases to export.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class ExportCasesArgs
    {
        public List<long> CaseNodeIds { get; set; }
    }
}
