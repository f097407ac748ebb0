/*
 * Declares three boolean search settings stored in the database, each defaulting to false and
 * carrying a key, a description, a privilege requirement and one or more settings groups.
 */
using PrivaVia.DBAppSettings;

namespace PrivaVia.Cabinet.Server.Server.Search;

public class SearchAppSettings
{
    /// <summary>
    /// Hidden from underprivileged users, and gated by the numeric privilege 34 instead of a named
    /// privilege.
    /// </summary>
    public static readonly DBAppSetting<bool> ShowCurrentDossierTitleSearchOption =
        new DBAppSetting<bool>(
        "ShowCurrentDossierTitleSearchOption",
        defaultValue: false,
        description: "Adds current dossier title option to title search dropdown, saved searches could be affected when hiding it.",
        privilege: 34,
        group: DBAppSettingGroupEnum.Search,
        hideFromUnderprivilegedUsers: true
        );

    /// <summary>
    /// Unlike the other two settings, it does not pass hideFromUnderprivilegedUsers, and it sits in
    /// the Search group only.
    /// </summary>
    public static readonly DBAppSetting<bool> PostponeRegularSearchOnDossierUpdate =
        new DBAppSetting<bool>(
            "PostponeRegularSearchOnDossierUpdate",
            defaultValue: false,
            description:
            "When updating a dossier this setting allows the temporary cancelling of any active search and restarts the temporary cancelled search after the handling of dossier update.",
            privilege: 33,
            group: DBAppSettingGroupEnum.Search
        );

    /// <summary>
    /// The key comes from nameof, so renaming this field changes the stored key. It uses the plural
    /// privileges and groups parameters, which lists it under both General and Search.
    /// </summary>
    public static readonly DBAppSetting<bool> UseCSearchForArchiveAndMyArchiveSearches =
        new DBAppSetting<bool>(
            nameof(UseCSearchForArchiveAndMyArchiveSearches),
            defaultValue: false,
            description:
            "Setting this to true causes textual searches in Archive or My Archive to be transparently forwarded to cSearch instead of the regular search procedure. The results from cSearch will be used to populate the main window result list.",
            privileges: DBAppSettingPrivileges.F2Setter,
            groups: new GroupList { DBAppSettingGroupEnum.General, DBAppSettingGroupEnum.Search },
            hideFromUnderprivilegedUsers: true
        );
}
