/*
 * An interface with no members; implementing it adds no obligations beyond the type itself.
 */
namespace PrivaVia.Product.F2.Common.Cases
{
    public interface IMergeDocument
    {
    }
}
