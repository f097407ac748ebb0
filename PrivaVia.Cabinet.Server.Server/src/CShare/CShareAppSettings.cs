using System;
using PrivaVia.DBAppSettings;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common.DocumentSharing;

namespace PrivaVia.Cabinet.Server.Server.CShare
{
    /// <summary>
    /// Defaults for new external share links. A link becomes active at today plus the FromDate
    /// days, at the FromDate time, and stays active until today plus the ToDate days, at the ToDate
    /// time. With the defaults, a link made on day D runs from D at 00:00 to D+2 at 23:59.
    /// </summary>
    public class CShareAppSettings
    {
        /// <summary>
        /// Determines the number of days from today the default from date should be set to, when creating new download link for external parties.
        /// </summary>
        public static readonly DBAppSetting<int> SendDownloadLinkFromDateDaysFromToday = new DBAppSetting<int>(nameof(SendDownloadLinkFromDateDaysFromToday), 0, "Determines the number of days from today the default from date should be set to, when creating new download link for external parties.", DBAppSettingPrivileges.F2Setter, DBAppSettingGroupEnum.DocumentSharing, DBAppSettingFlagEnum.ClientSetting);

        /// <summary>
        /// Determines the time for the from date, when creating new download link for external parties.
        /// </summary>
        public static readonly DBAppSetting<TimeSpan> SendDownloadLinkFromDateDefaultTime = new DBAppSetting<TimeSpan>(nameof(SendDownloadLinkFromDateDefaultTime), new TimeSpan(0, 0, 0), "Determines the default time for the from date, when creating new download link for external parties.", DBAppSettingPrivileges.F2Setter, DBAppSettingGroupEnum.DocumentSharing, DBAppSettingFlagEnum.ClientSetting);

        /// <summary>
        /// Determines the number of days from today the default to date should be set to, when creating new download link for external parties.
        /// </summary>
        public static readonly DBAppSetting<int> SendDownloadLinkToDateDaysFromToday = new DBAppSetting<int>(nameof(SendDownloadLinkToDateDaysFromToday), 2, "Determines the number of days from today the default to date should be set to, when creating new download link for external parties.", DBAppSettingPrivileges.F2Setter, DBAppSettingGroupEnum.DocumentSharing, DBAppSettingFlagEnum.ClientSetting);

        /// <summary>
        /// Determines the time for the to date, when creating new download link for external parties.
        /// </summary>
        public static readonly DBAppSetting<TimeSpan> SendDownloadLinkToDateDefaultTime = new DBAppSetting<TimeSpan>(nameof(SendDownloadLinkToDateDefaultTime), new TimeSpan(23, 59, 00), "Determines the default time for the to date, when creating new download link for external parties.", DBAppSettingPrivileges.F2Setter, DBAppSettingGroupEnum.DocumentSharing, DBAppSettingFlagEnum.ClientSetting);

        /// <summary>
        /// Determines the default notify type, when creating new download link for external parties.
        /// </summary>
        public static readonly DBAppSetting<SendDownloadLinkNotifyType> SendDownloadLinkNotifyTypeDefaultType = new DBAppSetting<SendDownloadLinkNotifyType>(nameof(SendDownloadLinkNotifyTypeDefaultType), SendDownloadLinkNotifyType.WhenDocumentIsDownloadedOrTimeIsUp, "Determines the default notify type, when creating new download link for external parties.", DBAppSettingPrivileges.F2Setter, DBAppSettingGroupEnum.DocumentSharing, DBAppSettingFlagEnum.ClientSetting);

        /// <summary>
        /// Determines the number of days from today the default from date should be set to, when creating new upload link for external parties.
        /// </summary>
        public static readonly DBAppSetting<int> SendUploadLinkFromDateDaysFromToday = new DBAppSetting<int>(nameof(SendUploadLinkFromDateDaysFromToday), 0, "Determines the number of days from today the default from date should be set to, when creating new upload link for external parties.", DBAppSettingPrivileges.F2Setter, DBAppSettingGroupEnum.DocumentSharing, DBAppSettingFlagEnum.ClientSetting);

        /// <summary>
        /// Determines the time for the from date, when creating new upload link for external parties.
        /// </summary>
        public static readonly DBAppSetting<TimeSpan> SendUploadLinkFromDateDefaultTime = new DBAppSetting<TimeSpan>(nameof(SendUploadLinkFromDateDefaultTime), new TimeSpan(0, 0, 0), "Determines the default time for the from date, when creating new upload link for external parties.", DBAppSettingPrivileges.F2Setter, DBAppSettingGroupEnum.DocumentSharing, DBAppSettingFlagEnum.ClientSetting);

        /// <summary>
        /// Determines the number of days from today the default to date should be set to, when creating new upload link for external parties.
        /// </summary>
        public static readonly DBAppSetting<int> SendUploadLinkToDateDaysFromToday = new DBAppSetting<int>(nameof(SendUploadLinkToDateDaysFromToday), 2, "Determines the number of days from today the default to date should be set to, when creating new upload link for external parties.", DBAppSettingPrivileges.F2Setter, DBAppSettingGroupEnum.DocumentSharing, DBAppSettingFlagEnum.ClientSetting);

        /// <summary>
        /// Determines the time for the to date, when creating new upload link for external parties.
        /// </summary>
        public static readonly DBAppSetting<TimeSpan> SendUploadLinkToDateDefaultTime = new DBAppSetting<TimeSpan>(nameof(SendUploadLinkToDateDefaultTime), new TimeSpan(23, 59, 00), "Determines the default time for the to date, when creating new upload link for external parties.", DBAppSettingPrivileges.F2Setter, DBAppSettingGroupEnum.DocumentSharing, DBAppSettingFlagEnum.ClientSetting);

        /// <summary>
        /// Determines the default notify type, when creating new upload link for external parties.
        /// </summary>
        public static readonly DBAppSetting<SendUploadLinkNotifyType> SendUploadLinkNotifyTypeDefaultType = new DBAppSetting<SendUploadLinkNotifyType>(nameof(SendUploadLinkNotifyTypeDefaultType), SendUploadLinkNotifyType.WhenDocumentIsUploadedOrTimeIsUp, "Determines the default notify type, when creating new upload link for external parties.", DBAppSettingPrivileges.F2Setter, DBAppSettingGroupEnum.DocumentSharing, DBAppSettingFlagEnum.ClientSetting);

        /// <summary>
        /// The mask to use when suggesting a title for the publication when sharing a download link with external parties. {0} is replaced by the dossier title.
        /// </summary>
        public static readonly DBAppSetting<string> PublicationDownloadLinkEmailsTitleMask = new DBAppSetting<string>(nameof(PublicationDownloadLinkEmailsTitleMask), "Download-link to {0}", "The mask to use when suggesting a title for the publication e-mails when sharing a download link with external parties. {0} is replaced by the dossier title.", DBAppSettingPrivileges.F2Setter, DBAppSettingGroupEnum.DocumentSharing);

        /// <summary>
        /// The mask to use when suggesting a title for the publication when sharing an upload link with external parties. {0} is replaced by the dossier title.
        /// </summary>
        public static readonly DBAppSetting<string> PublicationUploadLinkEmailsTitleMask = new DBAppSetting<string>(nameof(PublicationUploadLinkEmailsTitleMask), "Upload-link to {0}", "The mask to use when suggesting a title for the publication e-mails when sharing an upload link with external parties. {0} is replaced by the dossier title.", DBAppSettingPrivileges.F2Setter, DBAppSettingGroupEnum.DocumentSharing);
    }
}
