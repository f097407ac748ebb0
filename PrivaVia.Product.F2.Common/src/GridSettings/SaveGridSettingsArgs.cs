using System;

namespace PrivaVia.Product.F2.Common.GridSettings
{
    /// <summary>
    /// A grid layout that the current user saves; the layout text is compressed.
    /// </summary>
    public class SaveGridSettingsArgs
    {
        public string GridName { get; set; }
        public string SerializedAndCompressedLayoutSettings { get; set; }
        public bool AutoGrouping { get; set; }
        public bool ShowGrouping { get; set; }
        public string AssociatedObjectId { get; set; }
        public DateTime? LastUpdated { get; set; }
    }
}
