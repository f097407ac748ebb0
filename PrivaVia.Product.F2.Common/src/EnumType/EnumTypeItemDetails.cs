/*
 * Maps one EnumTypeItemDetails row for each enum type item. Its key is the item's own id and is
 * not auto-incremented, so the caller must set it. EnumTypeItemInfo reads the help text and
 * associated item columns from this table.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common.EnumType
{
    /// <summary>
    /// Corresponds to entries in the enumTypeItemDetails table
    /// </summary>    
    [Relation("EnumTypeItemDetails")]
    public class EnumTypeItemDetails
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = false)]
        public int EnumTypeItemId { get; set; }
        public int? AssociatedTypeItemId { get; set; }
        public string HelpTextTitle { get; set; }
        public string HelpText { get; set; }
        public int? AccessGroupId { get; set; }
    }
}
