/*
 * Mass-case close request that adds nothing beyond the list of case operations.
 */
namespace PrivaVia.Product.F2.Common.Cases
{
    public class CloseCasesArgs : MassCasesBaseArgs
    {
    }
}
