using PrivaVia.DBAppSettings;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.F2_REST;

/// <summary>
/// Holds F2-REST settings that are stored in the database.
/// </summary>
public static class F2RestAppSettings
{
    // This fairly broad setting has been chosen because basic auth may turn out to be needed for other local/dev systems.
    public static readonly DBAppSetting<bool> EnableBasicAuthentication = new DBAppSetting<bool>(
        appSettingKey: "EnableBasicAuthentication", defaultValue: false,
        description: "Enable/disable use of HTTP basic authentication in F2-REST. This should not be enabled in production systems!",
        groups: DBAppSettingGroupEnum.F2REST, privileges: DBAppSettingPrivileges.PrivaViaSuperSetter, flags: DBAppSettingFlagEnum.Cached);
}
