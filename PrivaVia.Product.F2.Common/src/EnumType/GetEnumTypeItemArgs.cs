/*
 * Identifies the enum type item to fetch by its integer id.
 */
namespace PrivaVia.Product.F2.Common.EnumType
{
    public class GetEnumTypeItemArgs
    {
        public int Id { get; set; }
    }
}
