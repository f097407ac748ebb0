/*
 * Collects every app setting whose key starts with a prefix, keyed by the key minus that prefix,
 * each value built by the caller's factory from the full key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Utility
{
  public static class AppSettingUtility
  {
    public static IReadOnlyDictionary<string, T> GetAllAppSettingsWithPrefix<T>(string prefix, Func<string, T> createNewAppsetting) where T : AppSetting
    {
      Dictionary<string, T> appsettings = new Dictionary<string, T>();

      // AllKeys must already be assigned, for example by AppSettingsProvider.Initialize, or
      // invoking it throws NullReferenceException.
      IEnumerable<string> matchingAppSettingKeys = AppSettingsProvider.AllKeys().Where((k) => k.StartsWith(prefix));

      // Example: with prefix "Db." the key "Db.Timeout" is stored under "Timeout".
      foreach (string matchingKey in matchingAppSettingKeys)
        appsettings.Add(matchingKey.Substring(prefix.Length), createNewAppsetting(matchingKey));

      return appsettings;
    }
  }
}
