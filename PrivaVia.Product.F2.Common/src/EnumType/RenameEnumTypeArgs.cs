/*
 * Rename request for a whole enum type, keyed by string id.
 */
namespace PrivaVia.Product.F2.Common.EnumType
{
    public class RenameEnumTypeArgs
    {
        public string EnumTypeId { get; set; }
        public string EnumTypeName { get; set; }
    }
}
