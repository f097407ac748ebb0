/*
 * Declares the dossier configuration as static readonly setting objects. Each one is built once
 * from a key, a default value and a trim option. The DBAppSetting fields also carry a description,
 * a privilege level, groups and flags. Callers read a setting through its field.
 * DossierListReadPageSize is the only one with a helper here, which works out a per-user page size
 * and falls back to a wildcard entry. CaseHelp stands apart because a loader delegate turns its
 * stored id into a CaseHelpAdm object.
 */
using PrivaVia.Cabinet.Server.Server.CaseHelpAdm;
using PrivaVia.Collections.Dictionary;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CaseHelpAdm.Args;
using PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Dossier
{
  /// <summary>
  /// Has only static members, so every setting is one shared object, created when the type is first
  /// initialised, and no instance is needed.
  /// </summary>
  public class DossierAppSettings
  {
    /// <summary>
    /// The key has no "Dossier." prefix, unlike WriteAccessToAccessTypeAll. The default is a
    /// placeholder text, padded with spaces, rather than an empty string, so an unconfigured value
    /// is never empty.
    /// </summary>
    public static readonly AppSetting<string> ReceiveSecureEmailAddress = new AppSetting<string>(
      "ReceiveSecureEmailAddress",
      " __Undefined__ ",
      trim: AppSetting.TrimSetting.EnableTrim
    );

    /// <summary>
    /// Indicates whether the <see cref="AccessType.AccessTypeAll"/> should be a write or read access type.
    /// </summary>
    public static readonly AppSetting<bool> WriteAccessToAccessTypeAll = new AppSetting<bool>(
      "Dossier.WriteAccessToAccessTypeAll",
      false,
      trim: AppSetting.TrimSetting.EnableTrim
    );

    /// <summary>
    /// Determines whether sendsecure is disabled for the entire installation
    /// set this setting to true to disable 'send secure'
    /// </summary>
    public static readonly DBAppSetting<bool> SendSecureDisabled = new DBAppSetting<bool>(
      "SendSecureDisabled",
      false,
      privileges: DBAppSettingPrivileges.PrivaViaInstaller,
      groups: new GroupList { DBAppSettingGroupEnum.General, DBAppSettingGroupEnum.TaskManagement, DBAppSettingGroupEnum.SendSecure },
      flags: DBAppSettingFlagEnum.EnvironmentSetting,
      description: "Determines whether send secure is disabled for the entire installation - to disable 'send secure' set this setting to 'true'"
    );

    /// <summary>
    /// Used in the old new dossier dialog to add 'An abbreviation of the approval type title, the
    /// number of documents and the first name and last name of the current user' as a default title when
    /// clicking the new dossier option from the main window or creating a new dossier via drag and drop and
    /// clicking the save button.
    /// </summary>
    public static readonly AppSetting<bool> AllowDefaultDossierTitleOnSaveAndSend = new AppSetting<bool>(
      "Dossier.AllowDefaultTitleOnSaveAndSend",
      false,
      trim: AppSetting.TrimSetting.EnableTrim
    );

    /// <summary>
    /// Uses the positional constructor order: key, default, description, privileges, group, flags.
    /// With the default of true, the wider read rule stays limited to archive search and "Search
    /// everywhere".
    /// </summary>
    public static readonly DBAppSetting<bool> ReadAccessAllDossiersOnlyOnArchive = new DBAppSetting<bool>(
      "ReadAccessAllDossiersOnlyOnArchive",
      true,
      "'Read access on all dossiers' is by default only active when doing archive search and 'Search everywhere'. Setting this to false will use this option for all searches and could cause performance problems.",
      DBAppSettingPrivileges.PrivaViaInstaller,
      DBAppSettingGroupEnum.General,
      DBAppSettingFlagEnum.EnvironmentSetting
    );

    /// <summary>
    /// When replying to/forwarding a dossier, the access is set to the same default as when creating
    /// a new dossier (configuration: DefaultDossierAccessType).
    /// The access on the original dossier is used instead if this is set to true.
    /// This was the default behavior before version 5.3
    /// </summary>
    public static readonly DBAppSetting<bool> UseAccessFomOriginalDossierInReplyForward = new DBAppSetting<bool>(
      "UseAccessFomOriginalDossierInReplyForward",
      false,
      "When replying to/forwarding a dossier, the access is set to the same default as when creating a new dossier (configuration: DefaultDossierAccessType).\nThe access on the original dossier is used instead if this is set to true.\nThis was the default behavior before version 5.3",
      privileges: DBAppSettingPrivileges.PrivaViaInstaller,
      groups: DBAppSettingGroupEnum.General,
      flags: DBAppSettingFlagEnum.Empty
    );

    /// <summary>
    /// Like every AppSetting field in this class, it is given only a key, a default and trimming,
    /// with no description, privileges or groups. Its default is true.
    /// </summary>
    public static readonly AppSetting<bool> CanSuppressMetadataAssistent =
      new AppSetting<bool>("CanSuppressMetadataAssistent", true, trim: AppSetting.TrimSetting.EnableTrim);

    /// <summary>
    /// Used to determine if the skip button in the metadata assistent is actually functional
    /// </summary>
    public static readonly AppSetting<string> MetadataAssistentTrustedDomains =
      new AppSetting<string>("MetadataAssistentTrustedDomains", trim: AppSetting.TrimSetting.EnableTrim);

    /// <summary>
    /// This determines the behaviour of encoding the not-ANSI file names for email attachments.
    /// If true it will use Base64 encoding to encode the name of the file.
    /// </summary>
    public static readonly AppSetting<bool> UseBase64ForAttachmentFileNameEncoding = new AppSetting<bool>(
      "useBase64ForAttachmentFileNameEncoding",
      false,
      trim: AppSetting.TrimSetting.EnableTrim
    );

    /// <summary>
    /// Determines the maximum attachments that can be on a single mail. Outlook by default has a limit of 255.
    /// </summary>
    public static readonly AppSetting<int> MailServerMaxAttachements =
      new AppSetting<int>("MailServerMaxAttachements", int.MaxValue, trim: AppSetting.TrimSetting.EnableTrim);

    /// <summary>
    /// This is one of three linked settings, together with CreateDossierDocumentIsChecked and
    /// CreateDossierDocumentAfterDossierIsCreatedIsVisible. This one decides whether the option is
    /// shown at all.
    /// </summary>
    public static readonly DBAppSetting<bool> CreateDossierDocumentIsVisible = new DBAppSetting<bool>(
      "CreateDossierDocumentIsVisible",
      true,
      "Determines whether the create dossier document option is visible per default when creating an approval from the main window.\n\nSee also CreateDossierDocumentIsChecked and CreateDossierDocumentAfterDossierIsCreatedIsVisible",
      DBAppSettingPrivileges.PrivaViaInstaller,
      DBAppSettingGroupEnum.General
    );

    /// <summary>
    /// Its description makes it the preset of the visible option. If CreateDossierDocumentIsVisible
    /// is false, this value alone decides. For example, Visible=false with Checked=true creates
    /// dossier documents without showing any choice.
    /// </summary>
    public static readonly DBAppSetting<bool> CreateDossierDocumentIsChecked = new DBAppSetting<bool>(
      "CreateDossierDocumentIsChecked",
      true,
      "Determines whether dossier documents are created when creating an approval from the main window. If CreateDossierDocumentIsVisible is enabled, then this setting determines the default value of the option.\n\nSee also CreateDossierDocumentAfterDossierIsCreatedIsVisible",
      DBAppSettingPrivileges.PrivaViaInstaller,
      DBAppSettingGroupEnum.General
    );

    /// <summary>
    /// Its description limits it to approvals created without a dossier document, because only
    /// those need the button on an existing dossier.
    /// </summary>
    public static readonly DBAppSetting<bool> CreateDossierDocumentAfterDossierIsCreatedIsVisible = new DBAppSetting<bool>(
      "CreateDossierDocumentAfterDossierIsCreatedIsVisible",
      true,
      "Determines whether the create dossier document button on created dossiers is visible. This is relevant for approvals created without a dossier document.\n\nSee also CreateDossierDocumentIsChecked and CreateDossierDocumentIsVisible",
      DBAppSettingPrivileges.PrivaViaInstaller,
      DBAppSettingGroupEnum.General
    );

    /// <summary>
    /// The default is false, so the keywords autocompleter is hidden unless an installer turns it
    /// on.
    /// </summary>
    public static readonly DBAppSetting<bool> CreateDossierKeywordsIsVisible = new DBAppSetting<bool>(
      "CreateDossierKeywordsIsVisible",
      false,
      "Determines whether the keywords autocompleter is visible per default when creating a dossier from the main window.",
      DBAppSettingPrivileges.PrivaViaInstaller,
      DBAppSettingGroupEnum.General
    );

    /// <summary>
    /// The default is an empty string, which by its description hides the link. The flags are Empty
    /// rather than EnvironmentSetting.
    /// </summary>
    public static readonly DBAppSetting<string> CreateDossierLinkUrl = new DBAppSetting<string>(
      "CreateDossierLinkUrl",
      "",
      "URL for the link on new dossier window. If no URL is provided, the link will not appear on the window. If a F2 URL is used the window will close when the link is clicked.",
      DBAppSettingPrivileges.PrivaViaInstaller,
      DBAppSettingGroupEnum.General,
      flags: DBAppSettingFlagEnum.Empty
    );

    /// <summary>
    /// This pairs with CreateDossierLinkUrl and supplies only the link text. A title without a URL
    /// still shows no link, according to the URL setting's description.
    /// </summary>
    public static readonly DBAppSetting<string> CreateDossierLinkTitle = new DBAppSetting<string>(
      "CreateDossierLinkTitle",
      "",
      "The text shown as the link on the new dossier window.",
      DBAppSettingPrivileges.PrivaViaInstaller,
      DBAppSettingGroupEnum.General,
      flags: DBAppSettingFlagEnum.Empty
    );

    /// <summary>
    /// The default is the current user. OverwriteUserDefaultSender decides whether this system
    /// value or the user's own choice applies.
    /// </summary>
    public static readonly DBAppSetting<DefaultSenderEnum> DefaultSender = new DBAppSetting<DefaultSenderEnum>(
      "DefaultSender",
      DefaultSenderEnum.CurrentUser,
      "Determines whether new dossiers have current user or current unit as sender",
      DBAppSettingPrivileges.PrivaViaInstaller,
      DBAppSettingGroupEnum.General
    );

    /// <summary>
    /// This needs the PrivaViaSuperSetter privilege rather than PrivaViaInstaller. If false,
    /// deleting a shared dossier soft-deletes it for every user.
    /// </summary>
    public static readonly DBAppSetting<bool> SharedDossiersDeletedForMeOnlyEnabled = new DBAppSetting<bool>(
      "SharedDossiersDeletedForMeOnlyEnabled",
      true,
      "If enabled, shared dossiers are just removed from the users archive when deleted. If disabled, the dossier is (soft) deleted for everyone when deleted, even if shared.",
      DBAppSettingPrivileges.PrivaViaSuperSetter,
      DBAppSettingGroupEnum.General
    );

    /// <summary>
    /// The default is true, so a dossier can be deleted even while it has an active approval
    /// attached, unless this is set to false.
    /// </summary>
    public static readonly DBAppSetting<bool> CanDeleteDossiersWithActiveApprovals = new DBAppSetting<bool>(
      "CanDeleteDossiersWithActiveApprovals",
      true,
      "Determines whether a dossier can be deleted while having an active approval attached.",
      DBAppSettingPrivileges.PrivaViaInstaller,
      DBAppSettingGroupEnum.General
    );

    /// <summary>
    /// With the default of false, a user's own default sender wins. With true, DefaultSender is
    /// used for everyone.
    /// </summary>
    public static readonly DBAppSetting<bool> OverwriteUserDefaultSender = new DBAppSetting<bool>(
      "OverwriteUserDefaultSender",
      false,
      "Determines whether the default sender on new dossiers are determined by the setting set by the user or the system, if true the default sender set by the system is used.",
      DBAppSettingPrivileges.PrivaViaSuperSetter,
      DBAppSettingGroupEnum.General
    );

    /// <summary>
    /// A username-to-size dictionary built through the helper. The default holds only the wildcard
    /// "*" with a value of 250. Read it through GetDossierListReadPageSize rather than directly, so
    /// that the wildcard fallback and the -1 result for a missing entry stay the same everywhere.
    /// </summary>
    public static readonly DBAppSetting<Dictionary<string, int>, OrdinalIgnoreCaseStringDictionary<int>> DossierListReadPageSize =
      DBAppSettingHelper.CreateOrdinalIgnoreCaseStringDictionaryDBAppSetting(
        "DossierListReadPageSize",
        new OrdinalIgnoreCaseStringDictionary<int>
        {
          { "*", 250 },
        },
        "This setting set the page size when fetching dossiers for lists of dossiers. The format is a username paired with a size (number of dossiers). The usernames are case insensitive.\r\n\r\nIn order to set a value for all users set the value of the username to *. The value of the accompanying size will be applied for all the users.\r\nIf the setting is enabled for all users via *, you can still set a different size a specific user via another key-value pair.\r\nIn order to disable paging for certain users, set their value to -1. In order to disable paging for all users, set the value for * to -1.",
        new List<int> { 34, },
        new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.General, },
        new List<DBAppSettingFlagEnum> { DBAppSettingFlagEnum.EnvironmentSetting, }
      );

    /// <summary>
    /// Uses the long positional overload, including the unnamed trailing arguments. Its stored key
    /// is "DossierSuggestionServiceEnabled", not the field name.
    /// </summary>
    public static readonly DBAppSetting<bool> SuggestionServiceEnabled = new DBAppSetting<bool>(
      "DossierSuggestionServiceEnabled",
      true,
      "Determines whether the service for dossier suggestions is enabled).",
      DBAppSettingPrivileges.PrivaViaSetter,
      new GroupList(DBAppSettingGroupEnum.General),
      DBAppSettingFlagEnum.EnvironmentSetting,
      false,
      null,
      AppSetting.TrimSetting.EnableTrim,
      false,
      false,
      false
    );

    /// <summary>
    /// The default is an empty list, so no SQLite error code is exempt and any SQLiteException
    /// leads to deletion of the database.
    /// </summary>
    public static readonly DBAppSetting<List<int>> SQLiteErrorCodesToAvoidDeleteDB = new DBAppSetting<List<int>>(
      "SQLiteErrorCodesToAvoidDeleteDB",
      new List<int>(),
      "This list of SQLite error-codes will not delete the SQLite database when thrown in SQLiteException all others will",
      DBAppSettingPrivileges.PrivaViaSetter,
      new GroupList(DBAppSettingGroupEnum.General),
      flags: DBAppSettingFlagEnum.EnvironmentSetting,
      trim: AppSetting.TrimSetting.EnableTrim
    );

    /// <summary>
    /// Determines whether caching is used to show dossier previews, which should decrease the time it takes
    /// to show these previews and avoid unnecessary calls to the server. 
    /// </summary>
    public static readonly DBAppSetting<bool> DossierPreviewCachingIsEnabled = new DBAppSetting<bool>(
      "DossierPreviewCachingIsEnabled",
      true,
      "Determines whether caching is used to show dossier previews, which should decrease the time it takes to show these previews and avoid unnecessary calls to the server.",
      DBAppSettingPrivileges.PrivaViaSuperSetter,
      DBAppSettingGroupEnum.General
    );

    /// <summary>
    /// Only a nullable long id is stored. Each load passes that id to a new CaseHelpAdmService,
    /// which returns the CaseHelpAdm object. Because the loader reads loadedValue!.Value, it relies
    /// on the loaded id being present. When nothing is loaded, the default object is built from
    /// CaseHelpAdmDTO.Default.
    /// </summary>
    public static readonly DBAppSetting<long?, CaseHelpAdm.CaseHelpAdm> CaseHelp = new DBAppSetting<long?, CaseHelpAdm.CaseHelpAdm>(
      "CaseHelp",
      // The function used after loading the value to process it
      loadedValue => new CaseHelpAdmService().GetCaseHelpAdm(
        new GetCaseHelpAdmArgs
        {
          Id = loadedValue!.Value,
        }
      ),
      new CaseHelpAdm.CaseHelpAdm(CaseHelpAdmDTO.Default),
      "Describes the casehelp configuration.",
      new List<int> { 35, },
      new List<DBAppSettingGroupEnum>
      {
        DBAppSettingGroupEnum.General,
        DBAppSettingGroupEnum.TaskManagement,
      },
      new List<DBAppSettingFlagEnum> { DBAppSettingFlagEnum.EnvironmentSetting, },
      typeof(CaseHelpAdmDTO)
    );

    /// <summary>
    /// The default is false, so the "dossier seen" column is not offered in the related parties
    /// grids.
    /// </summary>
    public static readonly DBAppSetting<bool> ReceiverRegistrationDossierSeenColumnEnabled = new DBAppSetting<bool>(
      "ReceiverRegistrationDossierSeenColumnEnabled",
      false,
      "Determines whether the column for receiver registration dossier seen is available in the related parties grids for dossiers.",
      DBAppSettingPrivileges.PrivaViaInstaller,
      DBAppSettingGroupEnum.General
    );

    /// <summary>
    /// The default is false, which keeps the creator assigned as responsible. By its description,
    /// true still assigns one for introductions and for unit access level.
    /// </summary>
    public static readonly DBAppSetting<bool> DontAlwaysAssignCreatorAsResponsible = new DBAppSetting<bool>(
      "DontAlwaysAssignCreatorAsResponsible",
      false,
      "If true, dossiers are created without a responsible except for introductions and unit access level.",
      DBAppSettingPrivileges.PrivaViaInstaller,
      DBAppSettingGroupEnum.General,
      DBAppSettingFlagEnum.EnvironmentSetting
    );

    /// <summary>
    /// This needs the PrivaViaSuperSetter privilege. The default of false selects the new dialog
    /// design.
    /// </summary>
    public static readonly DBAppSetting<bool> UseOldNewDossierDialogDesign = new DBAppSetting<bool>(
      "UseOldNewDossierDialogDesign",
      false,
      "If true, the old \"New Dossier\" dialog will be used, instead of the new design.",
      DBAppSettingPrivileges.PrivaViaSuperSetter,
      DBAppSettingGroupEnum.General,
      DBAppSettingFlagEnum.EnvironmentSetting
    );

    #region Functions

    /// <summary>
    /// Tries the exact username first, then the "*" wildcard, and returns -1 if neither is present;
    /// by the setting's description, -1 means no paging. For example, with the default {"*": 250},
    /// any user gets 250. With {"*": 250, "bob": -1}, bob gets -1. Whether the username match
    /// ignores case depends on the comparer of the dictionary returned by Value.
    /// </summary>
    public static int GetDossierListReadPageSize(string username) =>
      DossierListReadPageSize.Value.TryGetValue(username, out int pageSize) ? pageSize
      : DossierListReadPageSize.Value.TryGetValue("*", out pageSize) ? pageSize
      : -1;

    #endregion // Functions
  }
}
