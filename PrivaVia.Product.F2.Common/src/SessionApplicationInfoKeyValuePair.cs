/*
 * Plain mutable pair of strings with no checks; either value may be null.
 */
namespace PrivaVia.Product.F2.Common
{
    public class SessionApplicationInfoKeyValuePair
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
