/*
 * Mass-case request that adds access restriction parties, given as integer ids, with a read
 * restriction flag.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class AddAccessRestrictionArgs : MassCasesBaseArgs
    {
        public bool ReadAccessRestrictionPossible { get; set; }
        public List<int> Parties { get; set; }
    }
}
