/*
 * Request to store a short link: a key and the link it points to.
 */
namespace PrivaVia.Product.F2.Common.Links
{
    public class CreateShortLinkArgs
    {
        public string Key { get; set; }
        public string TargetLink { get; set; }
    }
}
