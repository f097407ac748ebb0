/*
 * Names the short link to delete by its numeric id.
 */
namespace PrivaVia.Product.F2.Common.Links
{
    public class DeleteShortLinkArgs
    {
        public long Id { get; set; }
    }
}
