/*
 * Declares two boolean database-backed app settings, each with a name, a default value, a
 * description, installer and setter privileges, and the General group. UseWebViewForCPort defaults
 * to true and carries the ReadOnly flag, while UseDeprecatedCPortModule defaults to false.
 */
using PrivaVia.DBAppSettings;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    public class CPortDesktopAppSettings
    {
        public static readonly DBAppSetting<bool> UseWebViewForCPort = new DBAppSetting<bool>(
            "UseWebViewForCPort",
            true,
            "When turned on it will use the chromium based version of Microsoft Edge to display cPort",
            new PrivilegeList { DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingPrivileges.PrivaViaSetter },
            DBAppSettingGroupEnum.General,
            DBAppSettingFlagEnum.ReadOnly);

        public static readonly DBAppSetting<bool> UseDeprecatedCPortModule = new DBAppSetting<bool>(
            "UseDeprecatedCPortModule",
            false,
            "Enables the use of the deprecated cPort module. Cannot be enabled automatically - needs F2 R&D database support to be able to enable",
            new PrivilegeList { DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingPrivileges.PrivaViaSetter },
            DBAppSettingGroupEnum.General);
    }
}
