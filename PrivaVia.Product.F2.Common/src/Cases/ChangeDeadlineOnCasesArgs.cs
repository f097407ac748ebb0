/*
 * Mass-case request that sets a deadline; the type allows a null Deadline.
 */
using System;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class ChangeDeadlineOnCasesArgs : MassCasesBaseArgs
    {
        public DateTime? Deadline { get; set; }
    }
}
