namespace PrivaVia.Product.F2.Common.EnumType
{
    /// <summary>
    /// Used in EnumTypeAdministration. Provide either ParentId, or one of the TypeIds, but not both.
    /// </summary>
    public class EnumTypeExportArgs
    {
        /// <summary>
        /// Assumptions: All enum type items in export belongs to the same type
        /// </summary>
        public int? ParentId { get; set; }

        /// <summary>
        /// Alternatively, the typeid could have been used to provide the type we are going to export
        /// </summary>
        public string TypeId { get; set; }
    }
}
