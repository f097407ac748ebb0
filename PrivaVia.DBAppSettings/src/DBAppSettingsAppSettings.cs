/*
 * Holds the configuration setting that supplies the default target key for database settings,
 * trimmed, with null when it is absent.
 */
#region

using PrivaVia.Utility;

#endregion

namespace PrivaVia.DBAppSettings
{
  public static class DBAppSettingsAppSettings
  {
    public static readonly AppSetting<string> TargetKey = new AppSetting<string>("DBAppSettings.TargetKey", null, trim: AppSetting.TrimSetting.EnableTrim);
  }
}
