/*
 * Stores one staff member's preview pane visibility, orientation and size under a given key, as a
 * row of a mapped relation with an auto-increment id. NoResultTypePreviewSettings can be built
 * from it.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Windows;


namespace PrivaVia.Product.F2.Common.F2UserSettings
{
    [Relation("F2UserSimplePreviewSettings")]
    public class F2UserSimplePreviewSettings
    {
        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }
        public long StaffId { get; set; }
        public string Key { get; set; }
        public bool PreviewVisible { get; set; }

        public PrivaViaOrientation PreviewOrientation { get; set; }

        public int PreviewWidth { get; set; }

        public int PreviewHeight { get; set; }

    }
}
