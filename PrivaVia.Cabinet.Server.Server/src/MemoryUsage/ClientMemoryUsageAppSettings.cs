/*
 * Declares settings for monitoring client memory usage. Three are plain application settings with
 * numeric defaults, and two are database-backed settings that target memory diagnostics at chosen
 * users.
 */
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.MemoryUsage
{
    public static class ClientMemoryUsageAppSettings
    {
        /// <summary>
        /// Defaults to -1 when the setting is not configured.
        /// </summary>
        public static readonly AppSetting<int> HighMemoryThresholdMB =
            new AppSetting<int>("ClientMemoryUsage.HighMemoryThresholdMB", -1);

        public static readonly AppSetting<int> SamplingPeriod =
            new AppSetting<int>("ClientMemoryUsage.SamplingPeriod", 3);

        public static readonly AppSetting<int> WarningThreshold =
            new AppSetting<int>("ClientMemoryUsage.WarningThreshold", 2);

        #region Memory usage diagnostics for selected users

        /// <summary>
        /// Database-backed, editable only with the PrivaViaSetter privilege, and listed under the
        /// Performance group; defaults to 500 MB for the users named in ClientDebugMemoryLogins.
        /// </summary>
        public static readonly DBAppSetting<int> ClientDebugHighMemoryThresholdMB =
            new DBAppSetting<int>("ClientDebugHighMemoryThresholdMB", defaultValue: 500,
        description: @"Memory threshold for the users in ClientDebugMemoryLogins",
            privilege: (int)DBAppSettingPrivileges.PrivaViaSetter, groups: new List<DBAppSettingGroupEnum>() { DBAppSettingGroupEnum.Performance },
        flag: DBAppSettingFlagEnum.Guide);

        /// <summary>
        /// Defaults to null, so no user is selected until logins are configured.
        /// </summary>
        public static readonly DBAppSetting<string[]> ClientDebugMemoryLogins =
            new DBAppSetting<string[]>("ClientDebugMemoryLogins", defaultValue: null,
            description: @"Comma-separated list of user logins, e.g. jdo, mse",
            privilege: (int)DBAppSettingPrivileges.PrivaViaSetter, groups: new List<DBAppSettingGroupEnum>() { DBAppSettingGroupEnum.Performance },
            flag: DBAppSettingFlagEnum.Guide);


        #endregion
    }
}
