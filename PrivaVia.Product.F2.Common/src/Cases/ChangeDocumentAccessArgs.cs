/*
 * Mass-case request that sets document access as an integer value.
 */
namespace PrivaVia.Product.F2.Common.Cases
{
    public class ChangeDocumentAccessArgs : MassCasesBaseArgs
    {
        public int DocumentAccess { get; set; }
    }
}
