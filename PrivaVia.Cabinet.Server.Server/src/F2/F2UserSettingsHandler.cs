using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Cabinet.Server.Server.DefaultUserSettings;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.Editor;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;
using log4net;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.DefaultUserSettings;
using PrivaVia.Product.F2.Common.ErrorHandling;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using F2UserSettings = PrivaVia.Product.F2.Common.F2UserSettings;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    /// <summary>
    /// Class for handling F2UserSettings
    /// </summary>
    public class F2UserSettingsHandler : IF2UserSettingsHandler
    {
        /// <summary>
        /// Shorthand for localizing messages, such as the missing-settings text thrown when
        /// re-fetching defaults.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private readonly EsdhUserInfo userInfo;
        private readonly GenericHandler<F2UserSettings.F2UserSettings> handler;
        private readonly F2DefaultUserSettingsHandler F2DefaultUserSettingsHandler;
        private readonly ILog Logger;

        [Obsolete("Get instance by DI/Resolve")]
        public F2UserSettingsHandler(EsdhUserInfo userInfo)
        {
            this.userInfo = userInfo;
            var relationName = GenericHandler<F2UserSettings.F2UserSettings>.GetRelationName(typeof(F2UserSettings.F2UserSettings));
            // The relation name is taken from the settings type, so the logging provider is bound
            // to the same table the handler reads and writes.
            handler = new GenericHandler<F2UserSettings.F2UserSettings>(null, LoggingProviderFactory.Construct(relationName, userInfo));
            F2DefaultUserSettingsHandler = new F2DefaultUserSettingsHandler(userInfo);

            Logger = LogManager.GetLogger(typeof(F2UserSettingsHandler));
        }

        [Obsolete("Get instance by DI/Resolve")]
        public F2UserSettingsHandler(ICurrentUserService currentUserService) : this(currentUserService.Context.CurrentUserInfo)
        {
        }

        /// <summary>
        /// Throws exceptions if user does not have the admin prvilege
        /// </summary>
        private void AdministratorCheck()
        {
            // Every admin-only operation goes through this one check, so deleting, saving by id
            // and re-fetching defaults all demand the same privilege.
            if (!userInfo.HasUserPrivilege(PrivilegeTypeType.SettingsAdministrator))
                throw new MissingPrivilegeException(PrivilegeTypeType.SettingsAdministrator);
        }

        /// <summary>
        /// Get an F2UserSettings object based on the given id
        /// </summary>
        /// <param name="id">Id of the f2usersetting object to get</param>
        /// <returns></returns>
        public F2UserSettings.F2UserSettings GetSettingsFromId(long id)
        {
            return handler.Get(id, false);
        }

        /// <summary>
        /// Logs an error and returns null if the staffId is not linked with any settings
        /// </summary>
        public long? GetSettingsId(int staffId)
        {
            // If several rows share a staff id, only the first one returned is used.
            var res = handler.Read("StaffId = @param1", staffId).FirstOrDefault();
            if (res == null)
            {
                Logger.ErrorFormat("Could not find F2UserSettings with staffId: {0}", staffId);
                return null;
            }

            return res.Id;
        }

        /// <summary>
        /// Deletes a row by id.
        /// Throws exceptions if user does not have the admin privilege.
        /// </summary>
        /// <param name="id">Id of the f2UserSetting to be deleted</param>
        public void DeleteRowWithId(long id)
        {
            AdministratorCheck();
            handler.DeleteById(id);
        }

        #region ------------------------ Overwrite user settings with default ------------------------
        private static string QuoteIdentifier(string name)
        {
            // Closing brackets are doubled so a setting name cannot end the bracketed identifier
            // early; for example "a]b" becomes "[a]]b]".
            return "[" + name.Replace("]", "]]") + "]";
        }

        private string ConstructSetStatement(List<F2DefaultUserSettings> subsets)
        {
            string setQuery = "";
            foreach (var dset in subsets)
            {
                if (!String.IsNullOrEmpty(dset.UserSettingName))
                {
                    // Each named setting becomes "[Name] = b.[Name]", so the update copies only
                    // the columns listed in the default subset.
                    setQuery += QuoteIdentifier(dset.UserSettingName) + " = b." + QuoteIdentifier(dset.UserSettingName) + ",";
                }
            }
            // remove , sign since we wont need it anymore
            if (setQuery.Length > 0)
            {
                // The trailing comma is dropped; with no named settings the result stays empty, so
                // callers must not build SQL from it.
                setQuery = setQuery.Remove(setQuery.Length - 1);
            }
            return setQuery;
        }

        private string ConstructSetlectList(List<F2DefaultUserSettings> subsets)
        {
            string selectList = "";
            foreach (var dset in subsets)
            {
                if (!String.IsNullOrEmpty(dset.UserSettingName))
                {
                    // The column order here matches the set statement, and each column must exist
                    // in the derived table aliased b.
                    selectList += QuoteIdentifier(dset.UserSettingName) + ",";
                }
            }
            // remove , sign since we wont need it anymore
            if (selectList.Length > 0)
            {
                selectList = selectList.Remove(selectList.Length - 1);
            }
            return selectList;
        }

        public F2UserSettings.F2UserSettings OverwriteF2UserSettingsHelper(int defaultSettingId, long f2UserSettingId, int staffId = 0)
        {
            //Read the updated F2DefaultUserSettings set
            var subsets = F2DefaultUserSettingsHandler.ReadDefaultUserSettingsSubset(defaultSettingId);
            // Zero stands for "the current user", so staff id 0 can never be targeted explicitly.
            var currentStaffId = staffId == 0 ? userInfo.StaffId : staffId;

            // If the user has no stored settings then return null
            var storedF2UserSettingsId = GetSettingsId(currentStaffId);
            // Nothing is created here; a user without a stored row gets null, not a copy of the
            // defaults.
            if (storedF2UserSettingsId == null)
                return null;

            F2UserSettings.F2UserSettings res;
            // When a default subset is defined, only those columns are copied; otherwise the whole
            // source row is taken over by the user.
            if (subsets.Count > 0)
                res = OverwriteSubSettingsForUser(f2UserSettingId, storedF2UserSettingsId.Value, ConstructSetStatement(subsets), ConstructSetlectList(subsets));
            else
                res = OverwriteSettingsForUser(f2UserSettingId, currentStaffId);
            return res;
        }

        public static int? GetDefaultMembershipIdForUser(int staffId)
        {
            // This is static and uses its own handler, so it reads without the current user's
            // logging provider.
            var userSettings = new GenericHandler<F2UserSettings.F2UserSettings>().Read("staffId = @param1", staffId).FirstOrDefault();
            return userSettings?.DefaultJobRole_MembershipId;
        }
        #endregion

        private F2UserSettings.F2UserSettings GetSettingsForUserHelper(int staffId)
        {
            var parameters = new Dictionary<string, object>();
            parameters["@staffId"] = staffId;
            // Reads at most one row ordered by id, so with duplicates the lowest id wins.
            var configs = handler.Read("staffId = @staffId", parameters, 1, "id", null, null, false);
            if (configs.Count > 0)
            {
                var settings = configs[0];
                TryUseBetaFilter(settings);
                return settings;
            }
            else
                return null;
        }

        /// <summary>
        /// <para>Get an F2UserSettings object linked to the staffId.</para>
        /// <para>If no settings are found, they will be created and saved first.</para>
        /// </summary>
        /// <param name="staffId">Needed by login</param>
        public F2UserSettings.F2UserSettings GetSettingsForUser(int staffId = 0, List<DefaultSettingRoletypesDTO> roleTypeMappings=null)
        {
            int overridenStaffId = staffId != 0 ? staffId : userInfo.StaffId;
            var settings = GetSettingsForUserHelper(overridenStaffId);
            if (settings == null)
            {
                // A user with no settings first tries role-based defaults and falls back to
                // built-in defaults only if no mapping applies.
                F2UserSettings.F2UserSettings setting = GetUserSettingsFromRoleType(settings, roleTypeMappings);
                if(setting == null)
                {
                    setting = new F2UserSettings.F2UserSettings();
                    setting.PopulateDefaultValues(userInfo.Language, EditorAppSettings.WebViewSpellCheckingLanguages, DossierAppSettings.DefaultSender);
                    setting.StaffId = overridenStaffId;
                    setting.LastUpdated = DateTimeUtility.GetPrivaViaNow();
                    // Re-reads the created row so the caller receives values as stored, including
                    // the generated id.
                    setting = handler.Get(handler.Create(setting));
                }
                return setting;
            }
            else
            {
                return WhenFirstFetchAddDefaultValues(settings, roleTypeMappings);
            }
         }

        private F2UserSettings.F2UserSettings GetUserSettingsFromRoleType(F2UserSettings.F2UserSettings settings,List<DefaultSettingRoletypesDTO> roleTypeMappings)
        {
            if (roleTypeMappings == null)
                return null;
            F2UserSettings.F2UserSettings setting = null;
            foreach (var mapping in roleTypeMappings)
            {
                // Every matching trust code is applied in turn, so when several match, the last
                // one's defaults win.
                if (mapping.SettingsType == SettingsTypes.UserSetups && userInfo.HasTrustCode(mapping.TrustCode))
                {
                    if (settings == null)
                    {
                        settings = new F2UserSettings.F2UserSettings();
                        settings.PopulateDefaultValues(userInfo.Language, EditorAppSettings.WebViewSpellCheckingLanguages, DossierAppSettings.DefaultSender);
                        settings.StaffId = userInfo.StaffId;
                    }
                    // The user's row must exist before the overwrite, because the helper returns
                    // null for a user without stored settings.
                    CreateOrUpdateSettings(settings, userInfo.StaffId);

                    // F2UserSettingsId is unwrapped with Value, so a matching mapping without a
                    // source row id throws.
                    setting = OverwriteF2UserSettingsHelper(mapping.DefaultUserSettingId, mapping.F2UserSettingsId.Value);
                }
            }
            return setting;
        }

        /// <summary>
        /// Method adds orginal default values if a new field has been added to f2Usersettings in database.
        /// </summary>
        private F2UserSettings.F2UserSettings WhenFirstFetchAddDefaultValues(F2UserSettings.F2UserSettings f2UserSettings, List<DefaultSettingRoletypesDTO> roleTypeMappings)
        {
            // A null spelling language is taken as the sign of a first fetch or of a column added
            // later, which triggers defaulting.
            if (f2UserSettings.SpellingLanguage == null)
            {
                var newSetting = GetUserSettingsFromRoleType(f2UserSettings, roleTypeMappings);
                if (newSetting != null)
                    return newSetting;
                f2UserSettings.PopulateDefaultValues(userInfo.Language, EditorAppSettings.WebViewSpellCheckingLanguages, DossierAppSettings.DefaultSender);
            }
            return f2UserSettings;
        }

        /// <summary>
        /// Update data fetched from an existing f2UserSetting and overwrite that row for the current user.
        /// Update when a new default Id has been chosen. Created(public) or company(private) settings now belongs to new user
        /// </summary>
        public F2UserSettings.F2UserSettings OverwriteSettingsForUser(long id, int staffId)
        {
            var settings = GetSettingsFromId(id);
            // The source row's values are reassigned to this staff id and then saved onto the
            // user's own row, not onto the source row.
            settings.StaffId = staffId;

            return CreateOrUpdateSettingsAndReturn(settings, staffId, false);
        }

        private F2UserSettings.F2UserSettings OverwriteSubSettingsForUser(long idToUpdateFrom, long idToBeUpdated, string setStatement, string selectList)
        {
            // Setting and selecting columns must come from the identifier-quoted lists built
            // above; only the ids are bound as parameters.
            var sql = @"
        update F2UserSettings
          set " + setStatement + @"
          from (select " + selectList + @" from F2UserSettings where id = @idToUpdateFrom) b
          where id = @idToBeUpdated";

            // Create DBHandler
            var dbHandler = new DBHandler();

            // Build command copying the selected settings from one row to the other
            var dbCommand = dbHandler.BuildCommand(sql);
            //Override values
            dbCommand.Parameters.AddWithValue("@idToUpdateFrom", idToUpdateFrom);
            dbCommand.Parameters.AddWithValue("@idToBeUpdated", idToBeUpdated);
            dbHandler.ExecuteNonQuery(dbCommand);

            //trigger changeDate
            var updateTrigger = handler.Get(idToBeUpdated);
            updateTrigger.LastUpdated = DateTimeUtility.GetPrivaViaNow();
            handler.Update(updateTrigger);

            return handler.Get(updateTrigger.Id);
        }

        /// <summary>
        /// Update the given settings and save them to database
        /// </summary>
        /// <param name="settings"></param>
        public void SaveSettings(F2UserSettings.F2UserSettings settings)
        {
            AdministratorCheck();
            var storedSettings = handler.Get(settings.Id);
            // A missing row is signalled by an id of 0 rather than null; the save is then skipped
            // and only logged.
            if (storedSettings.Id == 0)
            {
                Logger.ErrorFormat("Could not find F2UserSetting with id: {0}", settings.Id);
                return;
            }

            settings.LastUpdated = DateTimeUtility.GetPrivaViaNow();
            handler.Update(settings);
        }

        /// <summary>
        /// <para>Update data fetched from a profile app user and save it to database.</para>
        /// <para>The userInfo.staffId is used to fetch the correct usersettings to an user</para>
        /// </summary>
        public long SaveSettingsForUser(F2UserSettings.F2UserSettings settings)
        {
            // The staff id is forced to the caller's own, so a user cannot save settings onto
            // another user's row.
            settings.StaffId = userInfo.StaffId;
            return CreateOrUpdateSettings(settings, userInfo.StaffId);
        }

        public F2UserSettings.F2UserSettings SaveAndReturnSettingsForUser(F2UserSettings.F2UserSettings settings)
        {
            settings.StaffId = userInfo.StaffId;
            // Only this path enables the theme guard; saves by admins or from defaults may change
            // the theme freely.
            return CreateOrUpdateSettingsAndReturn(settings, userInfo.StaffId, true);
        }

        private long CreateOrUpdateSettings(F2UserSettings.F2UserSettings settings, int staffId, bool checkTheme = false)
        {
            // Runs before the existence lookup, so any filtering applies to both the create and
            // the update branch.
            TryUseBetaFilter(settings);

            var alreadyExist = GetSettingsForUserHelper(staffId);
            if (alreadyExist != null && alreadyExist.Id != 0)
            {
                if (checkTheme)
                    GuardThemeChanges(settings, alreadyExist);
                // The stored id is taken over, so an id sent by the client is ignored and the
                // user's existing row is updated.
                settings.Id = alreadyExist.Id;
                settings.LastUpdated = DateTimeUtility.GetPrivaViaNow();
                handler.Update(settings);
                return settings.Id;
            }
            settings.LastUpdated = DateTimeUtility.GetPrivaViaNow();
            settings.Id = (long)handler.Create(settings);
            return settings.Id;
        }

        private F2UserSettings.F2UserSettings CreateOrUpdateSettingsAndReturn(F2UserSettings.F2UserSettings settings, int staffId, bool checkTheme)
        {
            var id = CreateOrUpdateSettings(settings, staffId, checkTheme);
            return handler.Get(id);
        }

        private void TryUseBetaFilter(F2UserSettings.F2UserSettings settings)
        {
        }

        private void GuardThemeChanges(F2UserSettings.F2UserSettings newSettings, F2UserSettings.F2UserSettings oldSettings)
        {
            //If individual themes are not allowed then ignore any new theme.
            if (!F2GeneralServerAppSettings.AllowIndividualThemingOfClient && newSettings.ThemeName != oldSettings.ThemeName)
            {
                newSettings.ThemeName = oldSettings.ThemeName;
            }
        }

        /// <summary>
        /// <para>Create new user settings with the sent in f2UserSettingsUIR object</para>
        /// </summary>
        /// <param name="userSettings">F2UserSetting object to be created</param>
        /// <returns>Id of the new F2UserSetting</returns>
        public long CreateDefaultUserSetting(F2UserSettings.F2UserSettings userSettings)
        {
            // A null staff id marks the row as a default setting rather than one belonging to a
            // user.
            userSettings.StaffId = null;
            userSettings.LastUpdated = DateTimeUtility.GetPrivaViaNow();
            return (long)handler.Create(userSettings);
        }

        /// <summary>
        /// Copy the settings of the given user into the default user setting row with the given id
        /// </summary>
        public void ReFetchDefaultUserSettingFromUser(int staffId, long f2UserSettingId)
        {
            AdministratorCheck();
            //Will do the fetch
            var fetchedSetting = GetSettingsForUserHelper(staffId);
            if (fetchedSetting == null || fetchedSetting.Id == 0)
                throw new MissingResourceException(_("The selected user does not appear to have any user settings in the database"));

            //Check it exist
            handler.Get(f2UserSettingId);
            //Selected user setting row
            fetchedSetting.Id = f2UserSettingId;
            //Ensure it is default
            fetchedSetting.StaffId = null;
            //Overwrite it
            fetchedSetting.LastUpdated = DateTimeUtility.GetPrivaViaNow();
            handler.Update(fetchedSetting);
        }
    }
}
