using System.Collections.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.Users;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.ErrorHandling;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Utility;
using System.Data.SqlClient;
using PrivaVia.Database.Generic;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common.F2UserSettings;
using PrivaVia.Product.F2.Common.Documents;
using PrivaVia.ErrorHandling;
using System.Linq;
using log4net;
using System.Transactions;
using PrivaVia.Product.F2.Common.GridSettings;
using PrivaVia.Product.F2.Common.DefaultUserSettings;
using static PrivaVia.Cabinet.Server.Server.F2.GridSettings;

namespace PrivaVia.Cabinet.Server.Server.DefaultUserSettings
{
    /// <summary>
    /// A class to represent a handler for default user settings items.
    /// </summary>
    public class F2UserDefaultSettingsItemHandler
    {
        private GenericHandler<F2UserDefaultSettingsItem> Handler { get; set; }
        private readonly ILog Logger;
        private EsdhUserInfo CurrentUser;
        private static LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

        /// <summary>
        /// Constructs a new instance of <see cref="F2UserDefaultSettingsItemHandler"/>.
        /// </summary>
        /// <param name="currentUser">The current user info.</param>
        public F2UserDefaultSettingsItemHandler(EsdhUserInfo currentUser)
        {
            Handler = new GenericHandler<F2UserDefaultSettingsItem>();
            this.CurrentUser = currentUser;
            Logger = LogManager.GetLogger(typeof(F2UserDefaultSettingsItemHandler));
        }

        /// <summary>
        /// Requires the DefaultUserSettingsUpdate privilege and throws MissingPrivilegeException
        /// otherwise.
        /// </summary>
        private void AdministratorCheck()
        {
            if (!this.CurrentUser.HasUserPrivilege(PrivilegeTypeType.SettingsAdministrator))
            {
                throw new MissingPrivilegeException(PrivilegeTypeType.SettingsAdministrator);
            }
        }

        private bool DefaultSettingNameExists(string name)
        {
            // Name comparison follows the database collation, and a single matching row is enough
            // to reject.
            var settings = this.Handler.Read("Name = @Name", new { Name = name }, 1, "", null, null, true);
            return settings.Count > 0;
        }

        /// <summary>
        /// Gets a list of every available setting.
        /// </summary>
        public List<F2UserDefaultSettingsItem> GetDefaultSettings()
        {
            return this.Handler.ReadAll();
        }

        /// <summary>
        /// Gets one single default setting from an id.
        /// </summary>
        public F2UserDefaultSettingsItem GetMappingFromId(int defaultSettingId)
        {
            return this.Handler.Get<int>(defaultSettingId);
        }


        /// <summary>
        /// Gets default user settings corresponding to the id's of a given F2Usersettings object
        /// </summary>
        public List<F2UserDefaultSettingsItem> GetMappingsFromUserSettingsIds(List<long> defaultSettingIds)
        {
            // Each id is matched against the Id column; ids with no row are simply absent from the
            // result.
            return this.Handler.ReadFromIds(defaultSettingIds, "Id");
        }

        /// <summary>
        /// Creates onde default setting in the database
        /// </summary>
        public int CreateDefaultSettingItem(string name, int docId, SettingsTypes settingsType, bool active)
        {
            // The privilege check runs before the name check, so unprivileged callers learn
            // nothing about which names exist.
            AdministratorCheck();

            // Names must be unique; the check and the insert are separate calls with no
            // transaction between them.
            if (this.DefaultSettingNameExists(name))
            {
                throw new ValidationException(_("Could not create default setting: '{0}', the name already exists in the database", name));
            }

            object result = this.Handler.Create(new F2UserDefaultSettingsItem()
            {
                Name = name,
                UserDocId = docId,
                SettingsType = settingsType,
                Active = active,
                LastUpdated = DateTimeUtility.GetPrivaViaNow()
            });

            // The created key is returned from the insert and cast to int.
            return (int)result;
        }

        /// <summary>
        /// Update the given settings in the database
        /// </summary>
        public void UpdateDefaultSetting(F2UserDefaultSettingsItem mapping)
        {
            AdministratorCheck();

            // The timestamp is overwritten here, so any LastUpdated supplied by the caller is
            // discarded.
            mapping.LastUpdated = DateTimeUtility.GetPrivaViaNow();

            this.Handler.Update(mapping);
        }

        /// <summary>
        /// Updates a rows last updated column
        /// </summary>
        public void UpdateLastUpdated(int id)
        {
            AdministratorCheck();

            // Reads the whole row and writes it back with only LastUpdated changed.
            F2UserDefaultSettingsItem setting = this.Handler.Get<int>(id);
            setting.LastUpdated = DateTimeUtility.GetPrivaViaNow();
            this.Handler.Update(setting);
        }

        /// <summary>
        /// Delets a single default setting in the database
        /// </summary>
        public void DeleteDefaultSetting(int id)
        {
            AdministratorCheck();

            this.Handler.DeleteById(id, null, true);
        }

        /// <summary>
        /// Standard method for finding out wether defaultusersettings exist in the database
        /// </summary>
        public void DefaultUserSettingExists(int defaultUserSettingId)
        {
            // Returns nothing; any effect for a missing id comes only from what Get does.
            F2UserDefaultSettingsItem mapping = this.Handler.Get<int>(defaultUserSettingId);
        }
    }
}
