/*
 * Declares the database-backed settings that drive Office document preview and editing through a
 * WOPI server, each as a static DBAppSetting with a key, default, description, privilege level and
 * risk flags. Three helpers read them at call time. WopiHostBaseUrlFixTrailingSlash gives the host
 * URL without a final slash. IsWopiEnabled reports whether any Office Online option in
 * DocumentsAppSettings is on. AssertValidWopiConfiguration checks that the host URL, discovery URL
 * and token key are filled in and logs each one that is blank.
 */
using System.Linq;
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.Preview
{
    public class PreviewAppSettings
    {
        /// <summary>
        /// Used only by AssertValidWopiConfiguration to report blank settings.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(PreviewAppSettings));

        /// <summary>
        /// Parsed as an array. The default lists extensions with a leading dot.
        /// </summary>
        public static readonly DBAppSetting<string[]> WebViewAsOfficePreviewSupportedExtensions =
            new DBAppSetting<string[]>(
                "WebViewAsOfficePreviewSupportedExtensions",
                new string[] { ".doc", ".docx", ".docm", ".dot", ".dotm", ".xlsm", ".xlsx", ".ppt", ".pot", ".potx", ".pptx", ".pptm", ".pps", ".odt", ".ods", ".odp" },
                "The list of file types supported by the Office365 WOPI server.",
                (int)DBAppSettingPrivileges.PrivaViaSuperSetter,
                DBAppSettingGroupEnum.General,
                new FlagList { DBAppSettingFlagEnum.HighRisk, DBAppSettingFlagEnum.ParseAsArray });


        /// <summary>
        /// An empty default leaves the key unset, and AssertValidWopiConfiguration reports it as
        /// missing.
        /// </summary>
        public static readonly DBAppSetting<string> WopiCommunicationTokenKey =
            new DBAppSetting<string>(
                nameof(WopiCommunicationTokenKey),
                string.Empty,
                "The key used to encrypt JWT used in WOPI messages using HS256",
                (int)DBAppSettingPrivileges.PrivaViaSuperSetter,
                DBAppSettingGroupEnum.General,
                DBAppSettingFlagEnum.HighRisk);

        /// <summary>
        /// Unlike the three string settings, this one has a non-blank default of 120, and
        /// AssertValidWopiConfiguration does not check it.
        /// </summary>
        public static readonly DBAppSetting<int> WopiCommunicationTokenLifetimeMinutes =
            new DBAppSetting<int>(
                nameof(WopiCommunicationTokenLifetimeMinutes),
                120,
                "Lifttime in minutes of the token used to encrypt JWT used in WOPI messages",
                (int)DBAppSettingPrivileges.PrivaViaSuperSetter,
                DBAppSettingGroupEnum.General,
                DBAppSettingFlagEnum.HighRisk);

        /// <summary>
        /// Blank by default, so it counts as missing until an administrator sets it.
        /// </summary>
        public static readonly DBAppSetting<string> WopiDiscoveryUrl =
            new DBAppSetting<string>(
                nameof(WopiDiscoveryUrl),
                string.Empty,
                "The URL of the WOPI discovery document",
                (int)DBAppSettingPrivileges.PrivaViaSuperSetter,
                DBAppSettingGroupEnum.General,
                DBAppSettingFlagEnum.HighRisk);

        /// <summary>
        /// Read as stored, so a trailing slash may be present; WopiHostBaseUrlFixTrailingSlash
        /// removes it.
        /// </summary>
        public static readonly DBAppSetting<string> WopiHostBaseUrl =
            new DBAppSetting<string>(
                nameof(WopiHostBaseUrl),
                string.Empty,
                "The base URL of the WOPI host",
                (int)DBAppSettingPrivileges.PrivaViaSuperSetter,
                DBAppSettingGroupEnum.General,
                DBAppSettingFlagEnum.HighRisk);

        public static string WopiHostBaseUrlFixTrailingSlash
        {
            get
            {
                return (WopiHostBaseUrl.Value.IsNullOrWhiteSpace() || WopiHostBaseUrl.Value.Last() != '/') ?
                    WopiHostBaseUrl.Value :
                    WopiHostBaseUrl.Value.Substring(0, WopiHostBaseUrl.Value.Length - 1);
            }
        }

        /// <summary>
        /// True when any of the four Office Online preview or edit options is on.
        /// </summary>
        public static bool IsWopiEnabled()
        {
            // Reads only the DocumentsAppSettings options, not the WOPI values here, so true does
            // not mean the configuration is complete.
            var isWopiEnabled =
                   PrivaVia.Cabinet.Server.Server.Documents.DocumentsAppSettings.OfficeOnlineForPreviewInF2D2Enabled ||
                   PrivaVia.Cabinet.Server.Server.Documents.DocumentsAppSettings.OfficeOnlineToEditDocumentsInF2D2Enabled ||
                   PrivaVia.Cabinet.Server.Server.Documents.DocumentsAppSettings.OfficeOnlineForPreviewInDesktopEnabled ||
                   PrivaVia.Cabinet.Server.Server.Documents.DocumentsAppSettings.OfficeOnlineToEditDocumentsInDesktopEnabled;
            return isWopiEnabled;
        }

        /// <summary>
        /// Logs an error for each required setting that is blank, then returns false. It returns
        /// true only when all three are set, and it never throws.
        /// </summary>
        public static bool AssertValidWopiConfiguration()
        {
            // The query is deferred, so Any() and the foreach each evaluate it and read the
            // settings again.
            var missingConfiguration = new[] { WopiHostBaseUrl, WopiDiscoveryUrl, WopiCommunicationTokenKey }
                .Where(setting => setting.Value.IsNullOrWhiteSpace())
                ;

            if (!missingConfiguration.Any()) return true;
            // Errors follow the array order. With only the discovery URL set, two errors are
            // logged: first the host base URL, then the token key.
            foreach (var setting in missingConfiguration)
                Logger.Error($"Missing configuration of {setting.AppSettingKey}. Here is the description: {setting.Description}");
            return false;
        }
    }
}
