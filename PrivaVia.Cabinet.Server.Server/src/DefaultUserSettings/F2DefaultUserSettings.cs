using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.DefaultUserSettings
{
    /// <summary>
    /// A class to represent a default user setting.
    /// </summary>
    [Relation("F2DefaultUserSettings")]
    public class F2DefaultUserSettings
    {
        /// <summary>
        /// The id.
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public int Id
        {
            // Assigned by the database on insert because of PrimaryKeyAutoIncrement.
            get;
            set;
        }

        /// <summary>
        /// The default user settings id.
        /// </summary>
        public int DefaultUserSettingsId
        {
            get;
            set;
        }

        /// <summary>
        /// The user setting name.
        /// </summary>
        public string UserSettingName
        {
            get;
            set;
        }

        /// <summary>
        /// Parameterless constructor required for row materialisation.
        /// </summary>
        public F2DefaultUserSettings()
        {

        }
    }
}
