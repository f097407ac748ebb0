/*
 * How related search conditions combine; OR is 0 and so is the default.
 */
namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public enum RelatedSearchLogic
    {
        OR,
        AND
    }
}
