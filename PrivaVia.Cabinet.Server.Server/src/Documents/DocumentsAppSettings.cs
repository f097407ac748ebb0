/*
 * Declares database-backed application settings for document handling as static read-only
 * DBAppSetting fields. Each field gives a name, a default value, a description, a number and a
 * group. Most of them also pass a flag list containing EnvironmentSetting, and five pass none.
 * Callers read the current value through Value, as the document selection service does with
 * DocumentSelectionCallbackTimeout, which it turns into an HTTP timeout in milliseconds. The
 * settings fall into clusters: the selection callback, online and desktop office editing, document
 * versions, anonymization and PDF processing.
 */
using PrivaVia.DBAppSettings;
using System;
using PrivaVia.Product.F2.Common.Documents;
using System.Collections.Generic;
using static PrivaVia.DBAppSettings.DBAppSettingGroupEnum;

namespace PrivaVia.Cabinet.Server.Server.Documents
{
  /// <summary>
  /// Holds no instance state. Its fields are static so other files can import them with using
  /// static, as the document selection service does.
  /// </summary>
  public class DocumentsAppSettings
  {
    /* ReSharper disable InconsistentNaming*/

    public static readonly DBAppSetting<TimeSpan> DocumentSelectionCallbackTimeout = new DBAppSetting<TimeSpan>("DocumentSelectionCallbackTimeout", TimeSpan.FromSeconds(10), "Determines the timeout for callbacks to document selection services invoked via f2p-links", 35, DBAppSettingGroupEnum.Documents);

    /// <summary>
    /// This switch and the host page URL below share the Documents group and the EnvironmentSetting
    /// flag. The URL has a null default, so no host page is set out of the box.
    /// </summary>
    public static readonly DBAppSetting<bool> Office365Enabled = new DBAppSetting<bool>("Office365Enabled", false, "Enables Office 365 for document editing.", 34, DBAppSettingGroupEnum.Documents, new List<DBAppSettingFlagEnum>() { DBAppSettingFlagEnum.EnvironmentSetting });

    public static readonly DBAppSetting<string> Office365HostPageUrl = new DBAppSetting<string>("Office365HostPageUrl", null, "Host page url for Office 365", 34, DBAppSettingGroupEnum.Documents, new List<DBAppSettingFlagEnum>() { DBAppSettingFlagEnum.EnvironmentSetting });

    /// <summary>
    /// Defaults to 30 minutes. Unlike the switches around it, it carries no flag list.
    /// </summary>
    public static readonly DBAppSetting<TimeSpan> AutomaticOfficeWorkerDocumentPromotionInterval = new DBAppSetting<TimeSpan>("AutomaticOfficeWorkerDocumentPromotionInterval", TimeSpan.FromMinutes(30), "Determines how long we wait before automatically promoting working documents, edited in an online office client.", 34, DBAppSettingGroupEnum.Documents);

    /// <summary>
    /// This desktop pair, for editing and for preview, is flagged EnvironmentSetting and defaults
    /// to off.
    /// </summary>
    public static readonly DBAppSetting<bool> OfficeOnlineToEditDocumentsInDesktopEnabled = new DBAppSetting<bool>("OfficeOnlineToEditDocumentsInDesktopEnabled", false, "Enables Office online for editing documents in collaboration mode in F2 desktop.", 34, DBAppSettingGroupEnum.Documents, new List<DBAppSettingFlagEnum>() { DBAppSettingFlagEnum.EnvironmentSetting });
    public static readonly DBAppSetting<bool> OfficeOnlineForPreviewInDesktopEnabled = new DBAppSetting<bool>("OfficeOnlineForPreviewInDesktopEnabled", false, "Enables Office online when previewing documents in F2 desktop.", 34, DBAppSettingGroupEnum.Documents, new List<DBAppSettingFlagEnum>() { DBAppSettingFlagEnum.EnvironmentSetting });

    /// <summary>
    /// Unlike the desktop pair above, this F2D2 pair has no flag list, and both default to off.
    /// </summary>
    public static readonly DBAppSetting<bool> OfficeOnlineToEditDocumentsInF2D2Enabled = new DBAppSetting<bool>("OfficeOnlineToEditDocumentsInF2D2Enabled", false, "Enables Office online (wopi) for document editing in F2D2.", 34, DBAppSettingGroupEnum.Documents);
    public static readonly DBAppSetting<bool> OfficeOnlineForPreviewInF2D2Enabled = new DBAppSetting<bool>("OfficeOnlineForPreviewInF2D2Enabled", false, "Enables Office online (wopi) when previewing documents in F2D2.", 34, DBAppSettingGroupEnum.Documents);

    /// <summary>
    /// Entries are lowercase with a leading dot. This list is separate from the desktop editing
    /// list, so for example .odt appears only here and .doc appears only in the desktop list.
    /// </summary>
    public static readonly DBAppSetting<string[]> OfficeOnlineToEditDocumentsSupportedExtensions = new DBAppSetting<string[]>("OfficeOnlineToEditDocumentsSupportedExtensions", new[] { ".docx", ".docm", ".xlsm", ".xlsx", ".xlsb", ".ppsx", ".pptx", ".odt", ".ods", ".odp" }, "The list of file types that can be edited in collaboration using our office online plugin.", 34, DBAppSettingGroupEnum.Documents, new FlagList { DBAppSettingFlagEnum.EnvironmentSetting });

    /// <summary>
    /// Filed under the General group, unlike the online editing list, which sits in Documents.
    /// </summary>
    public static readonly DBAppSetting<string[]> DesktopEditingDocumentsSupportedExtensions = new DBAppSetting<string[]>("DesktopEditingDocumentsSupportedExtensions", new[] { ".doc", ".docx", ".docm", ".dot", ".dotm", ".dotx", ".pot", ".potx", ".pps", ".ppsm", ".ppsx", ".ppt", ".pptx", ".pptm", ".vsd", ".vsdx", ".xls", ".xlsx", ".xlsm", ".xlt", ".xltx", ".xltm" }, "The list of file types that can be edited from the F2 desktop client.", 34, General, new FlagList { DBAppSettingFlagEnum.EnvironmentSetting });
    
    /// <summary>
    /// Defaults to off and sits in the General group even though it concerns documents.
    /// </summary>
    public static readonly DBAppSetting<bool> ShowDocumentVersionsIsEnabled = new DBAppSetting<bool>("ShowDocumentVersionsIsEnabled", false, "Enables 'Show document versions' button when right clicking documents on dossiers.", 34, General, new List<DBAppSettingFlagEnum>() { DBAppSettingFlagEnum.EnvironmentSetting });

    // Anonymize documents

    public static readonly DBAppSetting<string> AnonymizeDocumentUrl = new DBAppSetting<string>("AnonymizeDocumentUrl", "https://demo.cleardox.io/backend/integration/privavia/", "Determines the Url that can be used to anonymize documents, i.e. cleaning documents from personal GDPR data.", 34, General, new List<DBAppSettingFlagEnum>() { DBAppSettingFlagEnum.EnvironmentSetting });
    /// <summary>
    /// Together with the URL above, this sets the anonymization provider's defaults, and both carry
    /// the EnvironmentSetting flag.
    /// </summary>
    public static readonly DBAppSetting<string> AnonymizeDocumentIdentity = new DBAppSetting<string>("AnonymizeDocumentIdentity", "Cleardox", "Determines the Identity of the anonymize provider, used for logging purposes.", 34, General, new List<DBAppSettingFlagEnum>() { DBAppSettingFlagEnum.EnvironmentSetting });
    public static readonly DBAppSetting<string> AnonymizeDocumentJwtKey = new DBAppSetting<string>("AnonymizeDocumentJwtKey", "<anonymize-document-jwt-key>", "Determines the key we use to encode the header that is used to verify requests used to anonymize documents.", 33, General, new List<DBAppSettingFlagEnum>() { DBAppSettingFlagEnum.EnvironmentSetting });
    /// <summary>
    /// new TimeSpan(5,0,0,0) reads as days, hours, minutes and seconds, so by default an anonymize
    /// link stays active for five days.
    /// </summary>
    public static readonly DBAppSetting<TimeSpan> AnonymizeDocumentJwtTimeToLive = new DBAppSetting<TimeSpan>("AnonymizeDocumentJwtTimeToLive", new TimeSpan(5,0,0,0), "Determines the time the anonymize link will be active for.", 33, General, new List<DBAppSettingFlagEnum>() { DBAppSettingFlagEnum.EnvironmentSetting });
    /// <summary>
    /// {0} is the original title. With string.Format, a title of "Report" becomes "Report -
    /// anonymiseret". This setting has no flag list.
    /// </summary>
    public static readonly DBAppSetting<string> AnonymizeDocumentTitleMask = new DBAppSetting<string>("AnonymizeDocumentTitleMask", "{0} - anonymiseret", "Determines the title that 'anonymized' documents will get, when they are uploaded to the dossier after being anonymized. {0} will be set to the original document title.", 34, General);
    /// <summary>
    /// Only .pdf is allowed by default. Entries carry a leading dot, like the office extension
    /// lists.
    /// </summary>
    public static readonly DBAppSetting<string[]> AnonymizeDocumentSupportedExtensions = new DBAppSetting<string[]>("AnonymizeDocumentSupportedExtensions", new[] { ".pdf" }, "The list of file types that can be anonymized by a third party application.", 34, General, new FlagList { DBAppSettingFlagEnum.EnvironmentSetting });
    /// <summary>
    /// The default holds one prefix that ends in a slash, so only URLs under that host's root share
    /// the prefix.
    /// </summary>
    public static readonly DBAppSetting<string[]> AnonymizeDocumentInternalDisplayedUrlPrefixes = new DBAppSetting<string[]>("AnonymizeDocumentInternalDisplayedUrlPrefixes", new[] { "https://auth.cleardox.io/" }, "List of internal URL prefixes that will avoid having links opening in a different browser when Anonymizing documents.", 34, General, new FlagList { DBAppSettingFlagEnum.EnvironmentSetting });

    /// <summary>
    /// Defaults to AllOperations, so by default every operation the enum covers is handled by
    /// PdfSharp.
    /// </summary>
    public static readonly DBAppSetting<PdfSharpOperationsEnum> PdfSharpOperations = new DBAppSetting<PdfSharpOperationsEnum>("PdfSharpOperations", PdfSharpOperationsEnum.AllOperations, "Determines which PDF operations are performed by PdfSharp instead of iText, iText is an outdated technology.", 34, General, new FlagList { DBAppSettingFlagEnum.EnvironmentSetting });

    /* ReSharper restore InconsistentNaming*/
  }
}
