using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.DefaultUserSettings;
using PrivaVia.Product.F2.Common.F2UserSettings;
using PrivaVia.Product.F2.Common.GridSettings;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.F2;

namespace PrivaVia.Cabinet.Server.Server.DefaultUserSettings
{
    /// <summary>
    /// A class to represent a default user setting.
    /// </summary>
    [Relation("F2UserDefaultSettingsItem")]
    public class F2UserDefaultSettingsItem
    {
        /// <summary>
        /// The id.
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public int Id
        {
            // Assigned by the database; CreateDefaultSettingItem returns it after insert.
            get;
            set;
        }

        /// <summary>
        /// The name
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// The doc id
        /// </summary>
        public int UserDocId
        {
            get;
            set;
        }

        /// <summary>
        /// The settingstype
        /// </summary>
        public SettingsTypes SettingsType
        {
            get;
            set;
        }

        /// <summary>
        /// A Boolean to indicate wether the setting is active.
        /// </summary>
        public bool Active
        {
            get;
            set;
        }

        /// <summary>
        /// The title of the doc.
        /// </summary>
        [Mapping(Field.Derived, Sql = "SELECT docTitle from Doc where id = UserDocId")]
        public string UserDocTitle
        {
            get;
            set;
        }

        /// <summary>
        /// Stamped with the current time by create and update in the item handler; may be null.
        /// </summary>
        public DateTime? LastUpdated
        {
            get;
            set;
        }

        public F2UserDefaultSettingsItem()
        {

        }

        /// <summary>
        /// LastUpdated and UserDocTitle are not copied from the DTO, so an update built from it
        /// relies on the handler to set LastUpdated.
        /// </summary>
        public F2UserDefaultSettingsItem(DefaultSettingsDTO defaultSetting)
        {
            this.Id = defaultSetting.Id;
            this.Name = defaultSetting.Name;
            this.UserDocId = defaultSetting.UserDocId;
            this.Active = defaultSetting.Active;
            this.SettingsType = defaultSetting.SettingsType;
        }

        /// <summary>
        /// Creates a default user settings dto from the settings items.
        /// </summary>
        public DefaultUserSettingsDTO ToDTO(F2UserSettings settings, List<string> selectedDefaultSetups, long f2UserSettingsId)
        {
            // SettingsType is always UserSetups here (the F2 user settings), whatever is stored on the item.
            return new DefaultUserSettingsDTO()
            {
                Id = this.Id,
                Name = this.Name,
                UserDocId = this.UserDocId,
                Active = this.Active,
                SettingsType = SettingsTypes.UserSetups,
                F2UserSettingsId = f2UserSettingsId,
                UserDocTitle = this.UserDocTitle,
                UserSettings = settings,
                LastUpdated = this.LastUpdated,
                SelectedDefaultSetups = selectedDefaultSetups,
            };
        }

        /// <summary>
        /// Creates a default list settings dto from the settings items.
        /// </summary>
        public DefaultListSettingsDTO ToDTO(ListSettingsDTO listSettingsDTO, SettingsTypes settingsTypes)
        {
            // The settings type comes from the caller rather than from the stored value.
            return new DefaultListSettingsDTO()
            {
                Id = this.Id,
                Name = this.Name,
                UserDocId = this.UserDocId,
                Active = this.Active,
                SettingsType = settingsTypes,
                UserDocTitle = this.UserDocTitle,
                LastUpdated = this.LastUpdated,
                ListSettingsDTO = listSettingsDTO,
            };
        }

        /// <summary>
        /// The settings type is always DefaultRibbonUserSettings for this overload.
        /// </summary>
        public DefaultRibbonSettingsDTO ToDTO(List<DefaultRibbonSettingDTO> ribbonSettings)
        {
            return new DefaultRibbonSettingsDTO()
            {
                Id = this.Id,
                Name = this.Name,
                UserDocId = this.UserDocId,
                Active = this.Active,
                SettingsType = SettingsTypes.RibbonSettings,
                UserDocTitle = this.UserDocTitle,
                LastUpdated = this.LastUpdated,
                RibbonSettings = ribbonSettings
            };
        }
    }
}
