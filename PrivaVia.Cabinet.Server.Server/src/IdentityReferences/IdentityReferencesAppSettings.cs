/*
 * Declares two database-backed string settings in the Identities group, holding the directories
 * for identity reference .config files and for their schema definition. Both are flagged as paths,
 * need the PrivaViaSetter privilege and enable trimming; in the second argument Dir passes
 * "IdentityReferences" where SchemaDir passes null.
 */
using PrivaVia.DBAppSettings;
using static PrivaVia.DBAppSettings.DBAppSettingGroupEnum;
using static PrivaVia.DBAppSettings.DBAppSettingFlagEnum;
using static PrivaVia.Utility.AppSetting;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    /// <summary>
    /// Holds only static readonly fields, so each setting is built once per type initialization.
    /// </summary>
    public class IdentityReferencesAppSettings
    {
        /// <summary>
        /// Directory to place identity references .config files
        /// </summary>
        public static readonly DBAppSetting<string> Dir = new DBAppSetting<string>("IdentityReferencesDir", "IdentityReferences", "Directory to place identity references .config files.", (int)DBAppSettingPrivileges.PrivaViaSetter, Identities, DBAppSettingFlagEnum.Path, false, null, TrimSetting.EnableTrim, false, false, true);
        /// <summary>
        /// Directory to place identity references schema definition
        /// </summary>
        public static readonly DBAppSetting<string> SchemaDir = new DBAppSetting<string>("IdentityReferencesSchemaDir", null, "Directory to place identity references schema definition.", (int)DBAppSettingPrivileges.PrivaViaSetter, Identities, DBAppSettingFlagEnum.Path, false, null, TrimSetting.EnableTrim, false, false, true);
    }
}
