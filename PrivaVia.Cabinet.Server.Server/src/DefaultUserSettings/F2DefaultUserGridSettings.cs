/*
 * Database row for a grid layout stored under a default user setting, copied field by field from a
 * user's GridSettings.
 */
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.DefaultUserSettings
{
    [Relation("F2DefaultUserGridSettings")]
    public class F2DefaultUserGridSettings
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public int Id { get; set; }
        public int DefaultUserSettingsId { get; set; }
        public int DocId { get; set; }
        public string GridName { get; set; }
        public string LayoutSettings { get; set; }
        public string AssociatedObjectId { get; set; }

        public F2DefaultUserGridSettings() { }

        /// <summary>
        /// Requires gridSettings.DocId to have a value, because reading Value of an empty nullable
        /// throws; Id is left for the auto-increment key.
        /// </summary>
        public F2DefaultUserGridSettings(GridSettings gridSettings, int defaultUserSettingsId)
        {
            DefaultUserSettingsId = defaultUserSettingsId;
            DocId = gridSettings.DocId.Value;
            GridName = gridSettings.GridName;
            LayoutSettings = gridSettings.LayoutSettings;
            AssociatedObjectId = gridSettings.AssociatedObjectId;
        }
    }
}
