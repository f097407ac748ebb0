/*
 * Maps one row of the F2UserApplicationSettings relation, which holds a staff member's main window
 * placement and pane sizes. PopulateDefaultValues overwrites every value except Id and StaffId
 * with a fixed starting layout.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common.F2UserSettings
{
    [Relation("F2UserApplicationSettings")]
    public class F2UserApplicationSettings
    {
        /// <summary>
        /// Marked as the auto-incrementing primary key, stored in column id.
        /// </summary>
        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
        public int Id { get; set; }

        public int StaffId { get; set; }

        public WindowState WindowState { get; set; }

        public int WindowWidth { get; set; }

        public int WindowHeight { get; set; }

        public int WindowTop { get; set; }

        public int WindowLeft { get; set; }

        public bool NavigationPaneVisible { get; set; }

        public int NavigationPaneWidth { get; set; }

        public int InsideNavigationPaneSplitterHeight { get; set; }

        public int CaseFoldersWidth { get; set; }

        /// <summary>
        /// Does not touch Id or StaffId, so the caller must set StaffId before or after this call.
        /// Example result: maximized window, zero bounds, visible navigation pane 240 wide,
        /// splitter 400, case folders 300.
        /// </summary>
        public void PopulateDefaultValues()
        {
            this.WindowState = WindowState.Maximized;
            WindowWidth = 0;
            WindowHeight = 0;
            WindowTop = 0;
            WindowLeft = 0;
            NavigationPaneVisible = true;
            NavigationPaneWidth = 240;
            InsideNavigationPaneSplitterHeight = 400;
            CaseFoldersWidth = 300;
        }
    }
}
