/*
 * Answers per-user questions from PerformanceAppSettings, resolving the "*" wildcard.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.Performance
{
   public static class PerformanceAppSettingsHelper
   {
      /// <summary>
      /// True only when the list holds exactly one entry and that entry is "*"; a list such as
      /// ["*", "bob"] does not count as all users.
      /// </summary>
      public static bool IsHWAccelerationDisabledForAllUsers
      {
         get => PerformanceAppSettings.DisableHWAcceleration.Value.Count() == 1 && PerformanceAppSettings.DisableHWAcceleration.Value.First() == "*";
      }

      public static bool IsHWAccelerationDisabledForUser(string username) => IsHWAccelerationDisabledForAllUsers || PerformanceAppSettings.DisableHWAcceleration.Value.Any(s => s.ToLower() == username.ToLower());
      /// <summary>
      /// A user's own entry wins over the wildcard. With {"*": 60, "bob": 10}, bob gets 10 and
      /// alice gets 60; with neither key present, the result is null.
      /// </summary>
      public static int? GetExtendedResourceDebuggingInterval(string username)
      {
         if (PerformanceAppSettings.ExtendedResourceDebugging.Value.TryGetValue(username, out var i))
            return i;
         if (PerformanceAppSettings.ExtendedResourceDebugging.Value.TryGetValue("*", out i))
            return i;
         return null;
      }

      public static int? GetCurrentWindowsLoggingInterval(string username)
      {
         if (PerformanceAppSettings.CurrentWindowsLogging.Value.TryGetValue(username, out var i))
            return i;
         if (PerformanceAppSettings.CurrentWindowsLogging.Value.TryGetValue("*", out i))
            return i;
         return null;
      }
   }
}
