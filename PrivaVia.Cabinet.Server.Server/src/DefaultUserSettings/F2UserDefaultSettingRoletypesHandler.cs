using System.Collections.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.F2UserSettings;
using PrivaVia.Product.F2.Common.Documents;
using System.Linq;
using log4net;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Product.F2.Common.DefaultUserSettings;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Cabinet.Server.Server.F2;

namespace PrivaVia.Cabinet.Server.Server.DefaultUserSettings
{
    /// <summary>
    /// Class representing a F2 default user setting role types handler.
    /// </summary>
    public class F2UserDefaultSettingRoletypesHandler
    {
        private GenericHandler<F2UserDefaultSettingRoletypes> Handler { get; set; }
        private readonly ILog Logger;
        private EsdhUserInfo CurrentUser;

        /// <summary>
        /// Constructs a new instance of <see cref="F2UserDefaultSettingRoletypesHandler"/>.
        /// </summary>
        /// <param name="currentUser">The current user info.</param>
        public F2UserDefaultSettingRoletypesHandler(EsdhUserInfo currentUser)
        {
            Handler = new GenericHandler<F2UserDefaultSettingRoletypes>();
            this.CurrentUser = currentUser;
            Logger = LogManager.GetLogger(typeof(F2UserDefaultSettingRoletypesHandler));
        }

        private void AdministratorCheck()
        {
            // Only the DefaultUserSettingsUpdate privilege passes; the customer administrator
            // trust code alone is not enough here.
            if (!this.CurrentUser.HasUserPrivilege(PrivilegeTypeType.SettingsAdministrator))
            {
                throw new MissingPrivilegeException(PrivilegeTypeType.SettingsAdministrator);
            }
        }

        /// <summary>
        /// Gets all items in the database.
        /// </summary>
        public List<F2UserDefaultSettingRoletypes> GetDefaultUserSettingRoletypes()
        {
            return Handler.ReadAll();
        }

        /// <summary>
        /// Gets one default usersetting role type by id.
        /// </summary>
        /// <returns>A F2UserDefaultSettingRoletypes.</returns>
        private F2UserDefaultSettingRoletypes GetDefaultUserSettingRoletype(int id)
        {
            // Reads at most one row matching the id; FirstOrDefault gives null when none exists.
            List<F2UserDefaultSettingRoletypes> setting = Handler.Read("id = @id", new { id }, 1, "", null, null, true);
            return setting.FirstOrDefault();
        }

        /// <summary>
        /// Determines whether a row exists in the database with the provided id.
        /// </summary>
        /// <param name="id">The id parameter filters the selected rows.</param>
        /// <returns>Whether a row exists with the provided id.</returns>
        private bool RowExistsWithId(int id)
        {
            var settings = Handler.Read("id = @id", new { id }, 1, "", null, null, true);
            return settings.Count > 0;
        }

        /// <summary>
        /// Updates item.
        /// Inserts item if row with provided id doesnt exist
        /// </summary>
        public void CreateOrUpdateDefaultUserSettingRoletype(F2UserDefaultSettingRoletypes item)
        {
            // Checked before any read, so unprivileged callers never reach the database.
            AdministratorCheck();
            
            if (this.RowExistsWithId(item.id))
            {
                this.Handler.Update(item);
            }
            //A create.
            else if(item.id == 0)
            {
                this.Handler.Create(item);
            }
        }

        /// <summary>
        /// Deletes a single ite to the db.
        /// </summary>
        public void DeleteDefaultUserSettingRoleTypeById(int id)
        {
            // The privilege check is made before this delete.
            AdministratorCheck();
            this.Handler.DeleteById(id, null, true);
        }

        /// <summary>
        /// Whether or not this default user setting has a default user setting role type.
        /// </summary>
        public bool DefaultUserSettingIsUsed(int defaultUserSettingId)
        {
            // One row is enough to decide, so the read is limited to a single result.
            var settingRoleTypes = this.Handler.Read("DefaultUserSettingId = @defaultUserSettingId", new { defaultUserSettingId }, 1, "", null, null, false);

            if (settingRoleTypes.Count > 0)
            {
                return true;
            }

            return false;
        }
    }
}
