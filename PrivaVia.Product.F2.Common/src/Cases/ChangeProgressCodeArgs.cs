/*
 * Mass-case request that sets an optional progress code as a nullable long.
 */
namespace PrivaVia.Product.F2.Common.Cases
{
    public class ChangeProgressCodeArgs : MassCasesBaseArgs
    {
        public long? ProgressCode { get; set; }
    }
}
