using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Product.F2.Common.F2UserSettings;
using PrivaVia.Product.F2.Common.GridSettings;
using PrivaVia.Product.F2.Common.Members;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Utility;
using System.Collections.Generic;
using System.Data.SqlClient;
using log4net;
using MappingAttribute = PrivaVia.Database.Generic.MappingAttribute;
using System.Transactions;
using PrivaVia.Cabinet.Server.Server.F2;

namespace PrivaVia.Cabinet.Server.Server.DefaultUserSettings
{
    /// <summary>
    /// A class to represent a handler for default user settings.
    /// </summary>
    public class F2DefaultUserSettingsHandler
    {
        private GenericHandler<F2DefaultUserSettings> Handler { get; set; }
        private readonly ILog Logger;
        private EsdhUserInfo CurrentUser;

        /// <summary>
        /// Constructs a new instance of <see cref="F2DefaultUserSettingsHandler"/>.
        /// </summary>
        /// <param name="currentUser">The current user info.</param>
        public F2DefaultUserSettingsHandler(EsdhUserInfo currentUser)
        {
            Handler = new GenericHandler<F2DefaultUserSettings>();
            this.CurrentUser = currentUser;
            Logger = LogManager.GetLogger(typeof(F2DefaultUserSettingsHandler));
        }

        /// <summary>
        /// Read the default user settings table with the correct id
        /// </summary>
        public List<F2DefaultUserSettings> ReadDefaultUserSettingsSubset(int defaultUserSettingsId)
        {
            // Every row for the template is returned; an unknown id gives an empty list.
            return Handler.Read("DefaultUserSettingsId = @defaultUserSettingsId", new { defaultUserSettingsId });
        }

        /// <summary>
        /// Creates a new default user setting
        /// </summary>
        public void Create(int defaultUserSettingsId, string settingName)
        {
            // Id is left at 0 so the auto-increment key is assigned on insert.
            F2DefaultUserSettings item = new F2DefaultUserSettings()
            {
                DefaultUserSettingsId = defaultUserSettingsId,
                UserSettingName = settingName
            };

            // No administrator check and no duplicate-name check are made here.
            Handler.Create(item);
        }

        /// <summary>
        /// Deletes a singel default user setting
        /// </summary>
        public void Delete(int defaultUserSettingsId)
        {
            // Deletes every row for the template, not a single row, since the filter is on
            // DefaultUserSettingsId.
            Handler.Delete("DefaultUserSettingsId = @param1", defaultUserSettingsId);
        }
    }
}
