/*
 * Rename request for an item identified by an integer id.
 */
namespace PrivaVia.Product.F2.Common.EnumType
{
    public class EnumTypeRenameArgs
    {
        public int Id { get; set; }
        public string Title { get; set; }
    }
}
