/*
 * Mass-case request that adds supplementary parties, given as user references, to the cases in
 * CaseOperations.
 */
using System.Collections.Generic;
using Party = PrivaVia.Product.F2.Common.Party;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class AddSupplementaryPartiesCaseArgs : MassCasesBaseArgs
    {
        public List<Party.UserReference> SupplementaryParties { get; set; }
    }
}
