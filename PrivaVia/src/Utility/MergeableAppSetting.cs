using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text.RegularExpressions;

namespace PrivaVia.Utility
{
  /// <summary>
  /// A setting whose text may name other settings as merge keys, "$Key$", which are replaced by
  /// their (merged) values when it is read; "$$" stands for a literal '$', and a key that names
  /// no setting is left as it stands.
  /// </summary>
  public class MergeableAppSetting<T> : AppSetting<string, T>
  {
    private static readonly Regex MergeKeyRegex = new Regex(@"\$\$|\$([^$\s]+)\$", RegexOptions.Compiled);

    public MergeableAppSetting(string appSettingKey, Func<string, T> transform, T defaultValue = default, bool emptyIsDefault = false,
      AppSettingParseFailedHandler onParseFailed = null, TrimSetting trim = TrimSetting.EnableTrim)
      : base(appSettingKey, transform, defaultValue, false, emptyIsDefault, null, onParseFailed, trim)
    {
    }

    protected override string GetAppSettingValue()
    {
      return Merge(AppSettingKey, base.GetAppSettingValue(), new HashSet<string>());
    }

    /// <summary>
    /// Where a merge key's value is read from.
    /// </summary>
    protected virtual string GetMergeValue(string key)
    {
      return AppSettingsProvider.Get(key);
    }

    private string Merge(string key, string value, HashSet<string> keysBeingMerged)
    {
      if (value == null || value.IndexOf('$') < 0)
        return value;
      if (!keysBeingMerged.Add(key))
        throw new ConfigurationErrorsException($"The merge keys of the app setting '{key}' refer back to it.");

      string result = MergeKeyRegex.Replace(value, m => m.Value == "$$" ? "$" : Merge(m.Groups[1].Value, GetMergeValue(m.Groups[1].Value), keysBeingMerged) ?? m.Value);
      keysBeingMerged.Remove(key);
      return result;
    }
  }

  public class MergeableAppSetting : MergeableAppSetting<string>
  {
    public MergeableAppSetting(string appSettingKey, string defaultValue = null, bool emptyIsDefault = false,
      AppSettingParseFailedHandler onParseFailed = null, TrimSetting trim = TrimSetting.EnableTrim)
      : base(appSettingKey, x => x, defaultValue, emptyIsDefault, onParseFailed, trim)
    {
    }
  }
}
