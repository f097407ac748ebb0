using System;
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.TimeZones
{
    /// <summary>
    /// Constains all setting used by timezone classes
    /// </summary>
    public static class TimeZoneAppSettings
    {
        /// <summary>
        /// Indicates whether time zones are shown in settings
        /// </summary>
        public static readonly DBAppSetting<bool> ShowTimeZonesInSettings =
            new DBAppSetting<bool>("ShowTimeZonesInSettings", false,
                "Enable users to select whether or not to use the local time zone of the client in F2. Setting the value to true will cause an option for time zones to appear in the user Settings dialog under User.",
                (int)DBAppSettingPrivileges.F2Setter, DBAppSettingGroupEnum.General, DBAppSettingFlagEnum.Empty, false, null,
                AppSetting.TrimSetting.EnableTrim, false, false, true);

        /// <summary>
        /// Server timezone
        /// </summary>
        public static readonly DBAppSetting<string> ServerTimeZoneIdSetting =
            new DBAppSetting<string>("ServerTimeZoneIdSetting", TimeZoneInfo.Local.Id, "The local timezone of the server - Valid time zones can be seen here https://msdn.microsoft.com/da-dk/library/ms912391.aspx in the column 'Name of Time Zone', e.g.: Atlantic Standard Time, GMT Standard Time, etc.", (int)DBAppSettingPrivileges.F2Setter, DBAppSettingGroupEnum.TimeZones);
    }
}
