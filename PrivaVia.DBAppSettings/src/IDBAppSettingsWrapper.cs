/*
 * Looks up a setting, or only its value, by name and target key.
 */
namespace PrivaVia.DBAppSettings
{
	public interface IDBAppSettingsWrapper
	{
        string GetDBAppSettingValue(string name, string targetKey);
        DBAppSettingLight? GetDBAppSetting(string appSettingKey, string targetKey);
    }
}
