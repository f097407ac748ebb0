/*
 * Vertical content alignment; Stretch is 0 and therefore the default.
 */
namespace PrivaVia.Product.F2.Common
{
    public enum VerticalContentAlignment
    {
        Stretch,
        Bottom,
        Top
    }
}
