/*
 * Declares two database-backed application settings that control case help during main window
 * actions and mass operation replay. Each setting carries a key, a default value, a description,
 * the privilege needed to set it and a settings group.
 */
using PrivaVia.DBAppSettings;
using PrivaVia.StringUtility;

namespace PrivaVia.Cabinet.Server.Server.MassOperationsStatus
{
    /// <summary>
    /// The settings are static readonly fields, so each DBAppSetting object is created once, when
    /// the class is first used, and shared by every caller.
    /// </summary>
    public class MassOperationsAppSettings
    {
        /// <summary>
        /// This setting can be set to true to disable case-help suggestions on right-click operations from the main
        /// window as well as on reply/forward.
        /// </summary>
        public static readonly DBAppSetting<bool> DisableCaseHelpOnMainWindowActions = new DBAppSetting<bool>(
            appSettingKey: "DisableCaseHelpOnMainWindowActions",
            defaultValue: false,
            description: "When set, case help suggestions on right-click operations from the main window as well as reply/forward are disabled",
            privileges: DBAppSettingPrivileges.PrivaViaSuperSetter,
            groups: DBAppSettingGroupEnum.TaskManagement
        );

        /// <summary>
        /// Defaults to true and is also flagged as an environment setting. Its description makes it
        /// depend on DisableCaseHelpOnMainWindowActions staying false, but this declaration does
        /// not check that.
        /// </summary>
        public static readonly DBAppSetting<bool> DecideOnceForAllEnabled = new DBAppSetting<bool>(
            appSettingKey: "DecideOnceForAllEnabled",
            defaultValue: true,
            description: "When replaying a mass operation, which failed because the user must respond to suggestions from casehelp, " + 
                "this settings enables the user to answer 'Do this for all following dossiers with the same suggestions'." +
                System.Environment.NewLine + System.Environment.NewLine +
                "Requires DisableCaseHelpOnMainWindowActions = false",
            privileges: DBAppSettingPrivileges.PrivaViaSuperSetter,
            groups: DBAppSettingGroupEnum.TaskManagement,
            flags: DBAppSettingFlagEnum.EnvironmentSetting
        );
    }
}
