/*
 * Declares four database-stored application settings that switch per-user client diagnostics:
 * disabling hardware acceleration, periodic logging of resource usage, periodic logging of open
 * windows, and client command logging. Each is a client setting in the General group with the
 * PrivaViaSetter privilege level. PerformanceAppSettingsHelper reads the first three and resolves
 * a user's entry against the "*" wildcard.
 */
using PrivaVia.Collections.Dictionary;
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.Performance
{
    public static class PerformanceAppSettings
   {
      /// <summary>
      /// The default is an empty list, so by default no user is listed. A single "*" entry covers
      /// all users.
      /// </summary>
      public static readonly DBAppSetting<string[]> DisableHWAcceleration =
   new DBAppSetting<string[]>("DisableHWAcceleration",
   new string[] { },
   "Lists the usernames of users who will run F2 with hardware acceleration disabled. The usernames are case insensitive. This setting can be used to avoid many rendering issues caused by external issues."
   + Environment.NewLine + Environment.NewLine
   + "In order to enable for all users set the value to *",
   (int)DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.General, DBAppSettingFlagEnum.ClientSetting);

      /// <summary>
      /// Maps a username, or "*", to a logging interval in seconds. With the empty default
      /// dictionary, the helper returns null for every user.
      /// </summary>
      public static readonly DBAppSetting<Dictionary<string, int>, OrdinalIgnoreCaseStringDictionary<int>> ExtendedResourceDebugging =
   DBAppSettingHelper.CreateOrdinalIgnoreCaseStringDictionaryDBAppSetting<int>("ExtendedResourceDebugging",
   new OrdinalIgnoreCaseStringDictionary<int>(),
   $"This setting enables logging of process resource usage and available memory. The format is a username paired with a time interval in seconds to wait between logging. The usernames are case insensitive.{Environment.NewLine}{Environment.NewLine}In order to enable for all users set the value of the username to *. The value of the accompanying time interval will be applied for all the users.{Environment.NewLine}If the setting is enabled for all users via *, you can still set a different time interval for a specific user via another key-value pair.",
   new List<int> { (int)DBAppSettingPrivileges.PrivaViaSetter }, new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.General }, new List<DBAppSettingFlagEnum> { DBAppSettingFlagEnum.ClientSetting });

      /// <summary>
      /// Uses the same key-and-interval format as ExtendedResourceDebugging. It is read through
      /// GetCurrentWindowsLoggingInterval, where a user's own entry takes precedence over "*".
      /// </summary>
      public static readonly DBAppSetting<Dictionary<string, int>, OrdinalIgnoreCaseStringDictionary<int>> CurrentWindowsLogging =
   DBAppSettingHelper.CreateOrdinalIgnoreCaseStringDictionaryDBAppSetting<int>("CurrentWindowsLogging",
   new OrdinalIgnoreCaseStringDictionary<int>(),
   $"This setting enables logging of number of open windows as well as their names. The format is a username paired with a time interval in seconds to wait between logging. The usernames are case insensitive.{Environment.NewLine}{Environment.NewLine}In order to enable for all users set the value of the username to *. The value of the accompanying time interval will be applied for all the users.{Environment.NewLine}If the setting is enabled for all users via *, you can still set a different time interval for a specific user via another key-value pair.",
   new List<int> { (int)DBAppSettingPrivileges.PrivaViaSetter }, new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.General }, new List<DBAppSettingFlagEnum> { DBAppSettingFlagEnum.ClientSetting });

      /// <summary>
      /// A single switch for all users, off by default; unlike the settings above, it has no
      /// per-user list.
      /// </summary>
      public static readonly DBAppSetting<bool> EnableClientCommandLogging =
new DBAppSetting<bool>("EnableClientCommandLogging", false,
"This setting enables logging of commands on the client",
(int)DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.General, DBAppSettingFlagEnum.ClientSetting);
   }
}
