namespace PrivaVia.Utility
{
  /// <summary>
  /// A text setting that may be stored Base64-encoded (UTF-8); text that is not Base64 is read
  /// as it stands.
  /// </summary>
  public class Base64EncodedAppSetting : AppSetting<string, string>
  {
    public Base64EncodedAppSetting(string appSettingKey, string defaultValue = null)
      : base(appSettingKey, value => Base64.TryDecode(value, out string decoded) ? decoded : value, defaultValue)
    {
    }
  }
}
