using PrivaVia.DBAppSettings;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.CPR
{
    /// <summary>
    /// App settings for the PrivaVia.Cabinet.Server.Server
    /// This class follows the Data Access Object pattern.
    /// </summary>
    public static class CPRServerAppSettings
    {
        /// <summary>
        /// Error codes from CPR that appear in this list are ignored by the subscription service.
        /// The default is four codes, stored as strings.
        /// </summary>
        public static readonly DBAppSetting<string[]> CPRErrorCodesToBeIgnored = new DBAppSetting<string[]>("CPRErrorCodesToBeIgnored", new string[]{"8483", "8484", "8485", "8486"}, "Determines which error codes (from CPR) that should ignored in the subscription service.", DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.CPR);

        /// <summary>
        /// The ClientSetting flag lets the client read this setting. The
        /// window still appears only where the field itself allows it.
        /// </summary>
        public static readonly DBAppSetting<bool> ShowCPRIntegrationWindow = new DBAppSetting<bool>(
            "ShowCPRIntegrationWindow",
            true,
            "Determines if typing a CPR number in an autocompleter field, should show the CPR integration window, if otherwise allowed by the field",
            DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.CPR, DBAppSettingFlagEnum.ClientSetting);
    }
}
