/*
 * Adapts the configuration file's appSettings section to the database-setting wrapper interface,
 * so that settings are read from configuration instead of a store that is aware of target keys.
 */
#region

using System.Configuration;
using PrivaVia.Utility;

#endregion

namespace PrivaVia.DBAppSettings
{
  public class AppSettingToDBAppSettingWrapper : IDBAppSettingsWrapper
  {
    public DBAppSettingLight GetDBAppSetting(string appSettingKey, string targetKey)
    {
      string value = GetDBAppSettingValue(appSettingKey, targetKey);
      if (value == null)
        return null;

      return new DBAppSettingLight { Name = appSettingKey, Value = value, TargetKey = targetKey };
    }

    public string GetDBAppSettingValue(string name, string targetKey)
    {
      // The target key is ignored, so every target gets the same value. A missing key gives null,
      // and GetDBAppSetting then returns null.
      return ConfigurationManager.AppSettings[name];
    }
  }
}
