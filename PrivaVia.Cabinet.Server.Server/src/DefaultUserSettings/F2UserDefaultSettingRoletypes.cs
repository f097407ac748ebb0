using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.DefaultUserSettings;

namespace PrivaVia.Cabinet.Server.Server.DefaultUserSettings
{
    /// <summary>
    /// Class representing a f2 default user setting role type.
    /// </summary>
    [Relation("F2UserDefaultSettingRoleTypes")]
    public class F2UserDefaultSettingRoletypes
    {
        /// <summary>
        /// The id.
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public int id
        {
            // Lower-case name, kept as is; the handlers filter on the column "id".
            get;
            set;
        }

        /// <summary>
        /// The trust code id.
        /// </summary>
        [Mapping(ColumnName = "TrustCodeId")]
        public int TrustCode
        {
            get;
            set;
        }

        /// <summary>
        /// The trust code name.
        /// </summary>
        [Mapping(Field.Derived, Sql = "SELECT trustName from TrustCode where TrustCode = TrustCodeId")]
        public string TrustCodeName
        {
            get;
            set;
        }

        /// <summary>
        /// The default user setting id.
        /// </summary>
        public int DefaultUserSettingId
        {
            get;
            set;
        }

        /// <summary>
        /// The default setting name.
        /// </summary>
        [Mapping(Field.Derived, Sql = "SELECT Name from F2UserDefaultSettingsItem where id = DefaultUserSettingId")]
        public string DefaultUserSettingName
        {
            get;
            set;
        }

        /// <summary>
        /// The priority for this setting and trust code combination.
        /// </summary>
        public int Priority
        {
            get;
            set;
        }

        /// <summary>
        /// Constructs a new instance of <see cref="F2UserDefaultSettingRoletypes"/> using a default parameterless constructor.
        /// </summary>
        public F2UserDefaultSettingRoletypes()
		{

		}

        /// <summary>
        /// Constructs a new instance of <see cref="F2UserDefaultSettingRoletypes"/>
        /// </summary>
        public F2UserDefaultSettingRoletypes(DefaultSettingRoletypesDTO dto)
        {
            // Carries the DTO Id over, so an Id of 0 makes the handler treat the item as new.
            this.id = dto.Id;
            this.TrustCode = dto.TrustCode;
            this.TrustCodeName = dto.TrustCodeName;
            this.DefaultUserSettingId = dto.DefaultUserSettingId;
            this.DefaultUserSettingName = dto.DefaultUserSettingName;
            this.Priority = dto.Priority;            
        }

        /// <summary>
        /// Maps data from an instance of this class to a <see cref="DefaultSettingRoletypesDTO"/> instance.
        /// </summary>
        /// <param name="f2UserSettingsId">The user sttings id.</param>
        /// <param name="settingsType">The setting type.</param>
        /// <returns>An instance of <see cref="DefaultSettingRoletypesDTO"/>.</returns>
        public DefaultSettingRoletypesDTO ToDTO(long? f2UserSettingsId, SettingsTypes settingsType)
        {
            // The settings type and user settings id come from the caller, since neither is stored
            // on this row.
            return new DefaultSettingRoletypesDTO()
            {
                Id = id,
                TrustCode = this.TrustCode,
                TrustCodeName = TrustCodeName,
                DefaultUserSettingId = DefaultUserSettingId,
                DefaultUserSettingName = DefaultUserSettingName,
                SettingsType = settingsType,
                F2UserSettingsId = f2UserSettingsId,
                Priority = Priority
            };
        }
    }
}
