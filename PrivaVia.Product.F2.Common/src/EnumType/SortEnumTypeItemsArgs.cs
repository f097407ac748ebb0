namespace PrivaVia.Product.F2.Common.EnumType
{
    /// <summary>
    /// Used for sorting enumtypes alphabetically
    /// </summary>
    public class SortEnumTypeItemsArgs
    {
        /// <summary>
        /// A string type key, like the values in EnumTypeConstants.
        /// </summary>
        public string TypeId { get; set; }

        /// <summary>
        /// If set, only the children for this enum type will be sorted alphabetically, otherwise all will be
        /// </summary>
        public int? EnumTypeItemId { get; set; }
    }
}
