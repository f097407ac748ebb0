/*
 * Base for mass-case requests: holds the list of per-case operations to apply.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Cases
{
    public abstract class MassCasesBaseArgs
    {
        public List<MassCaseOperationArgs> CaseOperations { get; set; }
    }
}
