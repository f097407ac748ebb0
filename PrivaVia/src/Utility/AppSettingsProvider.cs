using PrivaVia.Utility.Types;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace PrivaVia.Utility
{
  /// <summary>
  /// Provides a facility for fetching and altering application settings.
  /// Designed to be standalone, but has a dependency on TypeParsingUtility.
  /// </summary>
  public static class AppSettingsProvider
  {
    /// <summary>
    /// Get function for app settings key. Replacable with any function allowing contextual
    /// pattern for dynamic app settings. Initialize assigns a function that fetches from the supplied settings.
    /// </summary>
    public static Func<string, string> Getter { get; set; }

    /// <summary>
    /// Set function for app settings key. Replacable with any function allowing contextual
    /// pattern for dynamic app settings. Initialize assigns a function that sets in the supplied settings.
    /// GENERALLY NOT RECOMMENDED, use with care.
    /// </summary>
    public static Func<string, string, string> Setter { get; set; }

    public static string Get(string name)
    {
      // Either Initialize or a direct assignment must supply Getter before the first Get.
      if (Getter == null)
        throw new NotImplementedException("No application settings 'getter' supplied. Please assign one to AppSettingsProvider.Getter.");

      return Getter.Invoke(name);
    }

    public static string Set(string name, string value)
    {
      if (Setter == null)
        throw new NotImplementedException("No application settings 'setter' supplied. Please assign one to AppSettingsProvider.Setter.");

      return Setter.Invoke(name, value);
    }

    public static Func<IEnumerable<string>> AllKeys { get; set; }

    private static NameValueCollection AppSettings { get; set; }

    public static void Initialize(NameValueCollection settings)
    {
      // The lambdas below read this static property at call time, so they always see the most
      // recently initialized collection.
      AppSettings = settings;

      // A key present in the settings wins. Only a missing key (null) falls through to the
      // environment, not an empty value.
      Getter = (name) => AppSettings[name] ?? GetEnvironmentVariableIfEnabled(name);
      // Writes go into the supplied collection in memory, and the assigned value is returned.
      Setter = (name, value) => AppSettings[name] = value;
      // Keys are read on each call, so keys added through Setter later are included.
      AllKeys = () => AppSettings.AllKeys;
    }

    private static string GetEnvironmentVariableIfEnabled(string name)
    {
      // The switch is read only from the settings collection, never from the environment. Only a
      // parsed bool true enables the lookup.
      if (TypeParsingUtility.LoadFromAppSettingValue(AppSettings["EnableEnvironmentVariables"], typeof(bool), defaultOnFailure: true) is bool enableEnvironmentVariables && enableEnvironmentVariables)
        return Environment.GetEnvironmentVariable(name);
      return null;
    }
  }
}
