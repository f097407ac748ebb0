/*
 * Declares the CSearch settings: a mergeable configuration entry for the service URL, and a secret
 * stored as a database setting. The secret has no default, needs installer privileges and is
 * hidden from less-privileged users.
 */
using PrivaVia.F2.Configuration;
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.CSearch;

public static class CSearchAppSettings
{
    public static readonly F2MergeableAppSetting ServiceUrl = new F2MergeableAppSetting(key: "CSearch.ServiceURL");
    public static readonly DBAppSetting<string> CSearchAuthorizationSecret = new DBAppSetting<string>("CSearchAuthorizationSecret", defaultValue: null, description: "CSearch authorization secret for accessing CSearch API.", privileges: DBAppSettingPrivileges.PrivaViaInstaller, groups: DBAppSettingGroupEnum.CSearch, hideFromUnderprivilegedUsers: true);

}
