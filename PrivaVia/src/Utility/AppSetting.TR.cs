using System;
using PrivaVia.Utility.Types;

namespace PrivaVia.Utility
{
  /// <summary>
  /// A setting read by key through AppSettingsProvider, parsed as T by TypeParsingUtility and
  /// handed on as R through the transform. The raw text is read on every access, so a changed
  /// setting is seen without a restart.
  /// </summary>
  public class AppSetting<T, R> : AppSetting
  {
    private string _overrideValue;

    public string AppSettingKey { get; }
    public R DefaultValue { get; protected set; }
    protected Func<T, R> Transform { get; set; }
    protected bool IsRequired { get; }
    protected bool EmptyIsDefault { get; }
    protected TrimSetting Trim { get; }
    private AppSettingMissingHandler OnMissing { get; }
    private AppSettingParseFailedHandler OnParseFailed { get; }

    public AppSetting(string appSettingKey, Func<T, R> transform, R defaultValue = default, bool isRequired = false, bool emptyIsDefault = false,
      AppSettingMissingHandler onMissing = null, AppSettingParseFailedHandler onParseFailed = null, TrimSetting trim = TrimSetting.EnableTrim)
    {
      AppSettingKey = appSettingKey;
      Transform = transform;
      DefaultValue = defaultValue;
      IsRequired = isRequired;
      EmptyIsDefault = emptyIsDefault;
      OnMissing = onMissing;
      OnParseFailed = onParseFailed;
      Trim = trim;
    }

    /// <summary>
    /// True when the key has a value; with emptyIsDefault an empty value counts as none.
    /// </summary>
    public bool HasValue
    {
      get
      {
        string value = GetAppSettingValue();
        return value != null && !(EmptyIsDefault && value.Trim().Length == 0);
      }
    }

    /// <summary>
    /// The parsed value, or the default when the key is absent (required keys throw), empty with
    /// emptyIsDefault, or unparsable while a parse-failed handler is given; without a handler a
    /// bad value throws.
    /// </summary>
    public R Value
    {
      get
      {
        string value = GetAppSettingValue();
        if (value == null)
        {
          OnMissing?.Invoke(AppSettingKey);
          if (IsRequired)
            throw new System.Configuration.ConfigurationErrorsException($"The required app setting '{AppSettingKey}' is missing.");
          return GetDefaultValue();
        }

        if (EmptyIsDefault && value.Trim().Length == 0)
          return GetDefaultValue();

        try
        {
          return TransformValue(value);
        }
        catch (Exception ex) when (OnParseFailed != null)
        {
          OnParseFailed(AppSettingKey, value, ex);
          return GetDefaultValue();
        }
      }
    }

    /// <summary>
    /// Replaces the configured text with the given one for the rest of the process.
    /// </summary>
    public void OverrideWithValue(string value)
    {
      _overrideValue = value;
    }

    protected virtual string GetAppSettingValue()
    {
      return _overrideValue ?? AppSettingsProvider.Get(AppSettingKey);
    }

    protected virtual R GetDefaultValue()
    {
      return DefaultValue;
    }

    protected R TransformValue(string value)
    {
      try
      {
        return Transform((T)TypeParsingUtility.LoadFromAppSettingValue(value, typeof(T), Trim == TrimSetting.EnableTrim));
      }
      catch (Exception ex)
      {
        throw new FormatException($"The app setting '{AppSettingKey}' has the value '{value}', which cannot be read as {typeof(T).Name}.", ex);
      }
    }

    public static implicit operator R(AppSetting<T, R> setting)
    {
      return setting.Value;
    }
  }
}
