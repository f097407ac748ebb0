/*
 * Declares the two autosave interval options, in seconds, as database-backed app settings that
 * only the PrivaViaSetter privilege may change. Both are grouped under NgDP and flagged as client
 * settings. Each pairs a key with a default and a description: the fast interval defaults to 5 and
 * the slow one to 120. Both fields are static, so every instance shares them.
 */
using PrivaVia.DBAppSettings;

namespace PrivaVia.Cabinet.Server.Server.Autosave
{
    /// <summary>
    /// Holds no instance state, so the parameterless constructor has nothing to set, and creating
    /// an instance adds nothing to the two static settings.
    /// </summary>
    public class AutosaveAppSettings
    {
        public AutosaveAppSettings()
        {
        }

        /// <summary>
        /// Default 5 seconds. Changing it only changes the value offered for the fast option; users
        /// keep whichever option they chose.
        /// </summary>
        public static readonly DBAppSetting<int> AutosaveIntervalInSecondsFastConnection = new(
            appSettingKey: /*  key  */ "AutosaveIntervalInSecondsFastConnection",
            defaultValue: 5,
            description: "The interval in seconds with which to perform an autosave on a fast connection. No autosave is performed when there is nothing new to save. Changing this value will only affect the option value in settings and not change the setting to short save intervals. The user needs to ensure that they have choosen the short save interval for this to have an effect. This is the default option in settings",
            privileges: DBAppSettingPrivileges.PrivaViaSetter,
            groups: DBAppSettingGroupEnum.NgDP,
            flags: DBAppSettingFlagEnum.ClientSetting
            );

        /// <summary>
        /// Default 120 seconds, used only by users who have chosen the slow option.
        /// </summary>
        public static readonly DBAppSetting<int> AutosaveIntervalInSecondsSlowConnection = new(
            appSettingKey: /*  key  */ "AutosaveIntervalInSecondsSlowConnection",
            defaultValue: 120,
            description: "The interval in seconds with which to perform an autosave on a slow connection. No autosave is performed when there is nothing new to save. Changing this value will only affect the option value in settings and not change the setting to slow save intervals. The user needs to ensure that they have choosen the slow save interval for this to have an effect. The fast option is the default in settings",
            privileges: DBAppSettingPrivileges.PrivaViaSetter,
            groups: DBAppSettingGroupEnum.NgDP,
            flags: DBAppSettingFlagEnum.ClientSetting
            );
	}
}
