/*
 * A stored short link: its id, key, target link and the owner's username.
 */
namespace PrivaVia.Product.F2.Common.Links
{
    public class ShortLinkDTO
    {
        public long Id { get; set; }
        public string Key { get; set; }
        public string TargetLink { get; set; }
        public string OwnerUsername { get; set; }
    }
}
