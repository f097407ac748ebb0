/*
 * Looks up a short link by its key.
 */
namespace PrivaVia.Product.F2.Common.Links
{
    public class GetShortLinkArgs
    {
        public string Key { get; set; }
    }
}
