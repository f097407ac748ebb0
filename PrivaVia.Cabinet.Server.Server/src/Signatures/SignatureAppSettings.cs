/*
 * Declares two signature settings. The first is a trimmed application setting naming the directory
 * of default signature templates. The second is a database-stored boolean, false by default, that
 * is marked as a client setting and turns off manual signature insertion on dossier documents.
 */
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Signatures;

public static class SignatureAppSettings
{
    public static readonly AppSetting<string> DefaultSignatureTemplatesDir = new AppSetting<string>("DefaultSignatureTemplatesDir", null, false, null, Utility.AppSetting.TrimSetting.EnableTrim);

    /// <summary>
    /// Changing this setting is tied to the F2Setter privilege, and it is listed in the Documents
    /// group.
    /// </summary>
    public static readonly DBAppSetting<bool> DisableManualSignatureMerging =
        new DBAppSetting<bool>(
            "DisableManualSignatureMerging",
            defaultValue: false,
            description:
            "This setting disables the 'manual' signature insertion functionality (context-menu-action on documents on the dossier).",
            privilege: (int)DBAppSettingPrivileges.F2Setter,
            group: DBAppSettingGroupEnum.Documents,
            flag: DBAppSettingFlagEnum.ClientSetting);
}
