/*
 * A key and value pair of strings, both settable and unchecked.
 */
namespace PrivaVia.Product.F2.Common.Signatures
{
    public class SignatureMergeItem
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
