/*
 * Manages the default list-setting rows of one default user settings template, keyed by
 * F2UserDefaultSettingsId, through a GenericHandler over F2DefaultUserListSettings. Reads are open
 * to any caller. Creating, deleting and refetching first pass AdministratorCheck, which throws
 * AccessDeniedException when the caller lacks rights. The caller supplies the current user at
 * construction, and here only that check reads it. The refetch copies one staff member's own list
 * settings into the template with direct SQL.
 */
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Cabinet.Server.Server.F2;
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
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.Documents;
using log4net;
using MappingAttribute = PrivaVia.Database.Generic.MappingAttribute;
using System.Transactions;

namespace PrivaVia.Cabinet.Server.Server.DefaultUserSettings
{
    /// <summary>
    /// A class to represent a handler for the default list settings.
    /// </summary>
    public class F2DefaultUserListSettingsHandler
    {
        private GenericHandler<F2DefaultUserListSettings> Handler { get; set; }
        private readonly ILog Logger;
        private EsdhUserInfo CurrentUser;
        private static LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

        public F2DefaultUserListSettingsHandler(EsdhUserInfo currentUser)
        {
            Handler = new GenericHandler<F2DefaultUserListSettings>();
            this.CurrentUser = currentUser;
            Logger = LogManager.GetLogger(typeof(F2DefaultUserListSettings));
        }

        /// <summary>
        /// Gets a list of list settings by default user settings id
        /// </summary>
        public List<F2DefaultUserListSettings> GetListSettings(int defaultUserSettingsId)
        {
            // The single value is bound to the @param1 placeholder, and the delete below uses the
            // same form.
            return Handler.Read("F2UserDefaultSettingsId = @param1", defaultUserSettingsId);
        }

        /// <summary>
        /// Creates a new list setting
        /// </summary>
        public void CreateMapping(int defaultUserSettingsId, F2UserListSettings listSettings)
        {
            // The check runs before any row is built, so a denied caller leaves the table
            // untouched.
            AdministratorCheck();

            // The constructor takes ListId and the five display fields from the user's list
            // settings and stamps them with the template id.
            F2DefaultUserListSettings F2DefaultUserListSettings = new F2DefaultUserListSettings(defaultUserSettingsId, listSettings);

            Handler.Create(F2DefaultUserListSettings);
        }

        /// <summary>
        /// Deletes list settings by default user settings id
        /// </summary>
        public void DeleteDefaultListSettings(int defaultUserSettingId)
        {
            AdministratorCheck();

            Handler.Delete("F2UserDefaultSettingsId = @param1", defaultUserSettingId);
        }

        /// <summary>
        /// Copies ResultType, PreviewVisible, both orientations and ShowSearchFields from the staff
        /// member's F2UserListSettings into the template's rows that have the same ListId. ListId
        /// is the join key and stays unchanged. A template list for which the staff member has no
        /// settings is left as it was.
        /// </summary>
        public void RefetchListSettingsFromUser(int staffId, int defaultUserSettingsId)
        {
            AdministratorCheck();

            // The filter compares F2DefaultUserListSettings.F2UserDefaultSettingsId with the value passed
            // as defaultUserSettingsId, so every list row of that template is updated.
            var sql = @"
       UPDATE 
		    F2DefaultUserListSettings 
         SET 
		       ResultType = F2UserListSettings.ResultType,
			     PreviewVisible = F2UserListSettings.PreviewVisible,
			     PreviewOrientation = F2UserListSettings.PreviewOrientation,
			     CaseGridOrientation = F2UserListSettings.CaseGridOrientation,
			     ShowSearchFields = F2UserListSettings.ShowSearchFields 
         FROM 
		       F2UserListSettings 
		     WHERE
			     F2DefaultUserListSettings.ListId = F2UserListSettings.ListId AND
			     F2UserListSettings.StaffId = @staffId AND
           F2DefaultUserListSettings.F2UserDefaultSettingsId = @defaultSettingsId";

            DBHandler dbHandler = new DBHandler();
            SqlCommand command = dbHandler.BuildCommand(sql);

            // Both parameter names match the placeholders in the SQL, and their types are inferred
            // from the int arguments.
            command.Parameters.AddWithValue("@staffId", staffId);
            command.Parameters.AddWithValue("@defaultSettingsId", defaultUserSettingsId);


            dbHandler.ExecuteNonQuery(command);
        }

        private void AdministratorCheck()
        {
            // Either right is enough. The exception is thrown only when the user has neither the
            // BUSINESS_ADMINISTRATOR trust code nor the SettingsAdministrator privilege, so a
            // settings administrator without the trust code passes.
            if (!this.CurrentUser.HasTrustCode(TrustCodes.BUSINESS_ADMINISTRATOR) && !this.CurrentUser.HasUserPrivilege(PrivilegeTypeType.SettingsAdministrator))
            {
                throw new AccessDeniedException();
            }
        }
    }
}
