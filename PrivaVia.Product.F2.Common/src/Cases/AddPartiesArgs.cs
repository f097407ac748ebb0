/*
 * Mass-case request that adds case party references to the cases in CaseOperations.
 */
using System.Collections.Generic;
using Party = PrivaVia.Product.F2.Common.Party;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class AddPartiesArgs : MassCasesBaseArgs
    {
        public List<Party.CasePartyReference> Parties { get; set; }
    }
}
