/*
 * Holds one saved grid layout, mapped by attributes onto the GridSettings relation for
 * GenericHandler. Every constructor chains into the eight-argument one. Omitted values default to
 * Id 0, DocId null and LastUpdated null. The layout text is kept in uncompressed form here.
 * FromDTO and FromSaveGridSettingsArgs run the incoming SerializedAndCompressedLayoutSettings
 * through Decompress, and ToDTO applies Compress on the way out. An AssociatedObjectId of "0"
 * marks a user's standard layout, and any other value marks a personal layout for one list or
 * folder.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.GridSettings;
using PrivaVia.Utility.StringExtensions;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    [Relation("GridSettings")]
    public class GridSettings : IGridSettings
    {
        /// <summary>
        /// The key is auto-incremented by the database. The constructors that omit it pass 0,
        /// meaning the row is not yet stored.
        /// </summary>
        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)] public long Id { get; set; }
        public int? DocId { get; set; }
        public string GridName { get; set; }

        private string _layoutSettings;
        public string LayoutSettings
        {
            // The getter never returns null: a null value reads as "". As a result, ToDTO always
            // hands Compress a string.
            get { return _layoutSettings ?? ""; }
            set { _layoutSettings = value; }
        }

        public bool AutoGrouping { get; set; }
        public bool ShowGrouping { get; set; }
        public string AssociatedObjectId { get; set; }

        public System.DateTime? LastUpdated { get; set; }
        
        #region constructors

        /// <summary>
        /// This constructor leaves every property at its default. It is marked obsolete so that
        /// code other than GenericHandler uses a constructor with values.
        /// </summary>
        [System.Obsolete("For GenericHandler only")]
        public GridSettings() { }

        public GridSettings(long id, int? docId, string gridName, string layoutSettings, bool autoGrouping, bool showGrouping, string associatedObjectId, System.DateTime? lastUpdated)
        {
            Id = id;
            DocId = docId;
            GridName = gridName;
            LayoutSettings = layoutSettings;
            AutoGrouping = autoGrouping;
            ShowGrouping = showGrouping;
            AssociatedObjectId = associatedObjectId;
            LastUpdated = lastUpdated;
        }

        /// <summary>
        /// Chains with lastUpdated set to null.
        /// </summary>
        public GridSettings(long id, int? docId, string gridName, string layoutSettings, bool autoGrouping, bool showGrouping, string associatedObjectId) : this(id, docId, gridName, layoutSettings, autoGrouping, showGrouping, associatedObjectId, null)
        {
        }
        
        /// <summary>
        /// Chains with Id 0, for a row that has not been created yet but already carries a
        /// timestamp.
        /// </summary>
        public GridSettings(int? docId, string gridName, string layoutSettings, bool autoGrouping, bool showGrouping, string associatedObjectId, System.DateTime? lastUpdated) : this(0, docId, gridName, layoutSettings, autoGrouping, showGrouping, associatedObjectId, lastUpdated)
        {
        }

        /// <summary>
        /// Goes through the seven-argument constructor, so the result has Id 0, DocId null and
        /// LastUpdated null.
        /// </summary>
        public GridSettings(string gridName, string layoutSettings, bool autoGrouping, bool showGrouping, string associatedObjectId) : this(0, null, gridName, layoutSettings, autoGrouping, showGrouping, associatedObjectId)
        {
        }
        #endregion constructors

        #region DTO-methods
        public static GridSettings FromDTO(GridSettingsDTO dto)
        {
            // Decompress turns the DTO's compressed layout back into the text that LayoutSettings
            // holds. The other fields, including Id and LastUpdated, are copied as they are.
            return new GridSettings(dto.Id, dto.DocId, dto.GridName, dto.SerializedAndCompressedLayoutSettings.Decompress(), dto.AutoGrouping, dto.ShowGrouping, dto.AssociatedObjectId, dto.LastUpdated);
        }

        public static GridSettings FromSaveGridSettingsArgs(SaveGridSettingsArgs args)
        {
            // The save arguments carry no id, document or timestamp, so the new object starts with
            // Id 0, DocId null and LastUpdated null.
            return new GridSettings(args.GridName, args.SerializedAndCompressedLayoutSettings.Decompress(), args.AutoGrouping, args.ShowGrouping, args.AssociatedObjectId);
        }

        /// <summary>
        /// Field.Ignored keeps this computed property from being mapped to a column. Each read
        /// builds a new DTO with the layout compressed.
        /// </summary>
        [Mapping(Field.Ignored)]
        public GridSettingsDTO ToDTO
        {
            get { return new GridSettingsDTO(Id, DocId, GridName, LayoutSettings.Compress(), AutoGrouping, ShowGrouping, AssociatedObjectId, LastUpdated); }
        }
        #endregion DTO-methods

        /// <summary>
        /// A personal layout of one list or folder: any associatedObjectId but '0', the standard's.
        /// </summary>
        public bool IsPersonalNonStandard() => AssociatedObjectId != "0";

        /// <summary>
        /// A user's own standard layout of a grid: associatedObjectId '0'.
        /// </summary>
        public bool IsPersonalStandard() => AssociatedObjectId == "0";
    }
}
