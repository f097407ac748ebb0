/*
 * Carries the string id and name for creating an enum type.
 */
namespace PrivaVia.Product.F2.Common.EnumType
{
    public class CreateEnumTypeArgs
    {
        public string Name { get; set; }
        public string Id { get; set; }
    }
}
