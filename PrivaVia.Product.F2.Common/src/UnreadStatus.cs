/*
 * Read is 0 and Unread is 1, so a default value reads as Read.
 */
namespace PrivaVia.Product.F2.Common
{
    public enum UnreadStatus
    {
        Read = 0,
        Unread = 1
    }
}
