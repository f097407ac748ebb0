/*
 * Deactivation request naming the item by id, without a confirmation flag.
 */
namespace PrivaVia.Product.F2.Common.EnumType
{
    public class EnumTypeDeactivateArgs
    {
        public int Id { get; set; }
    }
}
