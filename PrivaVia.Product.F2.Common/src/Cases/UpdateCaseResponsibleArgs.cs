/*
 * Mass-case request that sets one user reference as responsible for the listed cases.
 */
using Party = PrivaVia.Product.F2.Common.Party;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class UpdateCaseResponsibleArgs : MassCasesBaseArgs
    {
        public Party.UserReference Responsible { get; set; }
    }
}
