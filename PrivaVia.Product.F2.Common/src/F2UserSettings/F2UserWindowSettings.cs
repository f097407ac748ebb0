/*
 * Stores a window's last position, size and maximised state for each staff member and window name,
 * as a row of a mapped relation with an auto-increment integer key. StaffId may be null.
 */
using PrivaVia.Database.Generic;


namespace PrivaVia.Product.F2.Common.F2UserSettings
{
    [Relation("F2UserWindowSettings")]
    public class F2UserWindowSettings
    {
        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
        public int Id { get; set; }
        public long? StaffId { get; set; }
        public string WindowName { get; set; }
        public int WindowHeight { get; set; }
        public int WindowWidth { get; set; }
        public int WindowTop { get; set; }
        public int WindowLeft { get; set; }
        public bool IsMaximized { get; set; }

    }
}
