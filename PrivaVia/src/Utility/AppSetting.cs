using System.Linq;


/// In this context application settings indicates application settings originating from initialization
/// and/or config files, environment variable or other sources that does not change during execution of process.

namespace PrivaVia.Utility
{
  /// <summary>
  /// Encapsulates a reference to a key in an astract key-value system (app settings, envvars, appconfig xml, etc.).
  /// Optionally provides a default value if key does not exist.
  /// </summary>
  public class AppSetting
  {
    /// <summary>
    /// Controls whether the raw setting text is trimmed before it is used.
    /// </summary>
    public enum TrimSetting
    {
      NoTrim,
      EnableTrim
    }
  }

  public class AppSetting<T> : AppSetting<T, T>
  {
    /// <summary>
    /// The identity conversion returns the value parsed for T unchanged. Trimming is on unless the
    /// caller opts out.
    /// </summary>
    public AppSetting(string appSettingKey, T defaultValue = default, bool emptyIsDefault = false, AppSettingParseFailedHandler onParseFailed = null, AppSetting.TrimSetting trim = AppSetting.TrimSetting.EnableTrim)
      : base(appSettingKey, (x) => x, defaultValue, false, emptyIsDefault, null, onParseFailed, trim)
    {}
  }
}
