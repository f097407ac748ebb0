/*
 * Maps a staff member's stored visibility flag for a named search group, with an auto-increment id
 * as primary key and IsVisible stored in column Visible.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Windows;

namespace PrivaVia.Product.F2.Common.F2UserSettings
{
    public class F2UserSearchGroupsSettings
    {
        #region Properties

        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        public long StaffId { get; set; }

        public string Name { get; set; }

        [Mapping(ColumnName = "Visible")]
        public bool IsVisible { get; set; }
        #endregion
    }
}
