/*
 * Maps one row of grid, preview and search-criteria sizes through the Relation and Mapping
 * attributes; nothing here enforces a single row per StaffId and ResultType pair.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Windows;
using PrivaVia.Product.F2.Common.GridSettings;

namespace PrivaVia.Product.F2.Common.F2UserSettings
{
    /// <summary>
    /// Stored pane sizes for a staff member and result type.
    /// </summary>
    [Relation("F2UserResultTypeSettings")]
    public class F2UserResultTypeSettings
    {
        #region Properties

        /// <summary>
        /// Id is auto-incremented by the database, so an unsaved instance still holds the default
        /// zero.
        /// </summary>
        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        public long StaffId { get; set; }

        public SearchResultType ResultType { get; set; }
        public int CaseGridWidth { get; set; }

        public int CaseGridHeight { get; set; }

        public int PreviewWidth { get; set; }

        public int PreviewHeight { get; set; }

        public int SearchCriteriaHeight { get; set; }
        #endregion
    }
}
