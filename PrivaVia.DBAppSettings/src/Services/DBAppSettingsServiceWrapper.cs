using PrivaVia.Database.Generic;

namespace PrivaVia.DBAppSettings.Services;

public class DBAppSettingsServiceWrapper : IDBAppSettingsWrapper
{
    /// <summary>
    /// Reads DBAppSetting.Value from the settings database.
    /// </summary>
    /// <param name="name">Name of the setting</param>
    /// <param name="targetKey">Optional: "Server" runs while selecting a server. "server@database" runs when selecting a database. Will select the more specific keys if provided. null is the same as universal setting. </param>
    /// <returns>DBAppSettings.Value string</returns>
    public string GetDBAppSettingValue(string name, string targetKey)
    {
        var setting = GetNullableSimpleDBAppSettingItem(name, targetKey);
        // Callers that treat a missing setting as normal should use GetDBAppSetting, which returns
        // null instead of throwing.
        if (setting == null)
            throw new ArgumentException($"Could not find DBAppSetting with name: '{name}' and TargetKey: '{targetKey}' in the database");
        return setting.Value;
    }

    public DBAppSettingLight? GetDBAppSetting(string name, string targetKey)
    {
        var setting = GetNullableSimpleDBAppSettingItem(name, targetKey);
        if (setting == null)
            return null;

        // Copies only Name, TargetKey and Value; the Id is not passed on.
        return new DBAppSettingLight
        {
            Name = setting.Name,
            TargetKey = setting.TargetKey,
            Value = setting.Value
        };
    }

    private static SimpleDBAppSettingItem? GetNullableSimpleDBAppSettingItem(string name, string targetKey)
    {
        var handler = new GenericHandler<SimpleDBAppSettingItem>();

        // Fetch all candidate settings for this name (including null for universal)
        var settings = handler.Read("Name = @name", new { name });

        return DBAppSettingsHandlerUtility.SelectSetting(settings, targetKey);
    }
}
