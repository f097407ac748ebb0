using System;
using System.Collections.Generic;
using PrivaVia.Utility;

namespace PrivaVia.F2.Configuration;

/// <summary>
/// A mergeable app setting that reads as its value wherever it is merged into a text.
/// </summary>
public class F2MergeableAppSetting<T> : MergeableAppSetting<T>
{
    public F2MergeableAppSetting(string appSettingKey, Func<string, T> transform, T defaultValue = default,
        AppSetting.TrimSetting trim = AppSetting.TrimSetting.EnableTrim)
        : base(appSettingKey, transform, defaultValue, trim: trim)
    {
    }

    /// <summary>
    /// Every app setting whose key starts with prefix, keyed by the rest of its key.
    /// </summary>
    public static IReadOnlyDictionary<string, F2MergeableAppSetting> GetAllAppSettingsWithPrefix(string prefix)
        => AppSettingUtility.GetAllAppSettingsWithPrefix(prefix, key => new F2MergeableAppSetting(key));

    public override string ToString() => Value?.ToString();
}

public class F2MergeableAppSetting : F2MergeableAppSetting<string>
{
    public F2MergeableAppSetting(string key, string defaultValue = null, AppSetting.TrimSetting trim = AppSetting.TrimSetting.EnableTrim)
        : base(key, x => x, defaultValue, trim)
    {
    }
}
