/*
 * Holds a list of DBAppSettingLight entries, set through either constructor or the property.
 */
using System.Collections.Generic;

namespace PrivaVia.DBAppSettings.Messages;

public class DBAppSettingsUpdated
{
    public List<DBAppSettingLight> DBAppSettings { get; set; }

    /// <summary>
    /// Leaves DBAppSettings null until it is assigned.
    /// </summary>
    public DBAppSettingsUpdated() { }

    public DBAppSettingsUpdated(List<DBAppSettingLight> dbAppSettings)
    {
        // Keeps the caller's list reference, so later changes to that list show here.
        DBAppSettings = dbAppSettings;
    }
}
