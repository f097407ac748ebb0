/*
 * Holds one stored grid layout as it is sent to the client, with its id, doc id, grid name,
 * grouping flags, associated object id and last update. It implements IGridSettings, and its
 * constructor fills all eight values in parameter order.
 */
using System;

namespace PrivaVia.Product.F2.Common.GridSettings
{
    /// <summary>
    /// A stored grid layout as it travels to the client: the layout text is compressed.
    /// </summary>
    public class GridSettingsDTO : IGridSettings
    {
        public long Id { get; set; }
        public int? DocId { get; set; }
        public string GridName { get; set; }
        public string SerializedAndCompressedLayoutSettings { get; set; }
        public bool AutoGrouping { get; set; }
        public bool ShowGrouping { get; set; }
        public string AssociatedObjectId { get; set; }
        public DateTime? LastUpdated { get; set; }

        public GridSettingsDTO() { }

        /// <summary>
        /// Takes values by position; gridName and associatedObjectId are both strings, so passing
        /// them swapped still compiles and stores each under the other's name.
        /// </summary>
        public GridSettingsDTO(long id, int? docId, string gridName, string serializedAndCompressedLayoutSettings, bool autoGrouping, bool showGrouping, string associatedObjectId, DateTime? lastUpdated)
        {
            Id = id;
            DocId = docId;
            GridName = gridName;
            SerializedAndCompressedLayoutSettings = serializedAndCompressedLayoutSettings;
            AutoGrouping = autoGrouping;
            ShowGrouping = showGrouping;
            AssociatedObjectId = associatedObjectId;
            LastUpdated = lastUpdated;
        }
    }
}
