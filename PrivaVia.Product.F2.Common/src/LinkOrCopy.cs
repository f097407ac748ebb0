/*
 * Link is 0 and Copy is 1, with values pinned explicitly.
 */
namespace PrivaVia.Product.F2.Common
{
    public enum LinkOrCopy
    {
        Link = 0,
        Copy = 1
    }
}
