/*
 * Maps one row of F2UserListExpanded, which records per staff member whether a keyed, named entry
 * is expanded.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common.F2UserSettings
{
    [Relation("F2UserListExpanded")]
    public class F2UserListExpanded
    {
        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        public long StaffId { get; set; }

        public string Key { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The column name is set explicitly, so renaming the property leaves the stored column
        /// unchanged.
        /// </summary>
        [Mapping(ColumnName = "Expandet")]
        public bool IsExpandet { get; set; }



    }
}
