using System.Linq;
using PrivaVia;
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;
using PrivaVia.Database;
using log4net;
using PrivaVia.Product.F2.Common.GDPR;
using System.Data.SqlClient;
using System.Data.Common;

namespace PrivaVia.Cabinet.Server.Server.GDPR
{
    /// <summary>
    /// GDPRAppSettings
    /// </summary>
    public class GDPRAppSettings
    {

        /// <summary>
        /// Whether to show the new public disclosure dialog on forced creation or not
        /// </summary>
        public static readonly DBAppSetting<bool> GDPRForceShowNewPublicDisclosureDialog =
            new DBAppSetting<bool>(
                appSettingKey: "GDPRForceShowNewPublicDisclosureDialog",
                defaultValue: false,
                description: "Determines whether the 'new public disclosure' dialog is shown by 'force' when creating a public disclosure from GDPR search. We will attempt to fill out the relevant meta data without showing the dialog if set to false.",
                privileges: DBAppSettingPrivileges.PrivaViaSetter, groups: DBAppSettingGroupEnum.GDPR);

        /// <summary>
        /// The abbreviation of the keyword to be used when forcing the creation/emulating the creation of a new public disclosure
        /// </summary>
        public static readonly DBAppSetting<string> GDPRMandatoryKeywordAbbreviation =
            new DBAppSetting<string>(
            appSettingKey: "GDPRMandatoryKeywordAbbreviation",
            defaultValue: null,
            description: "Attempts to set the keyword on the public disclosure, can be used to avoid showing the 'new public disclosure' dialog when being created from the GDPR search window. The abbreviation must match the 'external id' set on the keyword.",
            privileges: DBAppSettingPrivileges.PrivaViaSetter, groups: DBAppSettingGroupEnum.GDPR);

        /// <summary>
        /// The abbreviation of the journal plan to be used when forcing the creation/emulating the creation of a new public disclosure
        /// </summary>
        public static readonly DBAppSetting<string> GDPRMandatoryJournalPlanAbbreviation =
            new DBAppSetting<string>(
            appSettingKey: "GDPRMandatoryJournalPlanAbbreviation",
            defaultValue: null,
            description: "Attempts to set the JournalPlan on the public disclosure, can be used to avoid showing the 'new public disclosure' dialog when being created from the GDPR search window. The abbreviation must match the 'external id' set on the JournalPlan.",
            privileges: DBAppSettingPrivileges.PrivaViaSetter, groups: DBAppSettingGroupEnum.GDPR);

        /// <summary>
        /// The abbreviation of the action code to be used when forcing the creation/emulating the creation of a new public disclosure
        /// </summary>
        public static readonly DBAppSetting<string> GDPRMandatoryActionCodeAbbreviation =
            new DBAppSetting<string>(
            appSettingKey: "GDPRMandatoryActionCodeAbbreviation",
            defaultValue: null,
            description: "Attempts to set the ActionCode on the public disclosure, can be used to avoid showing the 'new public disclosure' dialog when being created from the GDPR search window. The abbreviation must match the 'external id' set on the ActionCode.",
            privileges: DBAppSettingPrivileges.PrivaViaSetter, groups: DBAppSettingGroupEnum.GDPR);

        /// <summary>
        /// The abbreviation of the disposal code to be used when forcing the creation/emulating the creation of a new public disclosure
        /// </summary>
        public static readonly DBAppSetting<string> GDPRMandatoryDisposalCodeAbbreviation =
            new DBAppSetting<string>(
            appSettingKey: "GDPRMandatoryDisposalCodeAbbreviation",
            defaultValue: null,
            description: "Attempts to set the DisposalCode on the public disclosure, can be used to avoid showing the 'new public disclosure' dialog when being created from the GDPR search window. The abbreviation must match the 'external id' set on the DisposalCode. The disposal code can in some cases be found automatically from the JournalPlan and ActionCode values.",
            privileges: DBAppSettingPrivileges.PrivaViaSetter, groups: DBAppSettingGroupEnum.GDPR);

        /// <summary>
        /// The format of the title for public disclosures created from GDPR searches
        /// </summary>
        public static readonly DBAppSetting<string> GDPRPublicDisclosureTitleMask =
            new DBAppSetting<string>(
            appSettingKey: "GDPRPublicDisclosureTitleMask",
            defaultValue: $"Persondatasøgning: '{{0}}'",
            description: $"Determines the title for the public disclosure generated from the GDPR search, we will attempt to fill '{{0}}' with information about the person involved. E.g. his or hers name, personal number etc.",
            privileges: DBAppSettingPrivileges.PrivaViaSetter, groups: DBAppSettingGroupEnum.GDPR);

        /// <summary>
        /// Determines which initial field when opening a new search window
        /// </summary>
        public static readonly DBAppSetting<GDPRInitialSearchArgumentType> GDPRInitialSearchFieldType =
            new DBAppSetting<GDPRInitialSearchArgumentType>(
            appSettingKey: "GDPRInitialSearchFieldType",
            defaultValue: GDPRInitialSearchArgumentType.CPR,
            description: $"Determines which field, based on the defined type, will be initially shown when opening a new GDPR search.",
            privileges: DBAppSettingPrivileges.PrivaViaSetter, groups: DBAppSettingGroupEnum.GDPR);

        /// <summary>
        /// Determines the allowed initial arguments for the GDPR search, with all values as default, all arguments type added to the argument list would be valid
        /// </summary>
        public static readonly DBAppSetting<GDPRInitialSearchArgumentType> GDPRAllowedInitialTypes =
            new DBAppSetting<GDPRInitialSearchArgumentType>(
            appSettingKey: "GDPRAllowedInitialTypes",
            defaultValue: GDPRInitialSearchArgumentType.Party | GDPRInitialSearchArgumentType.CPR | GDPRInitialSearchArgumentType.Email,
            description: $"Determines what type of arguments can be added to the initial arguments for the GDPR search (does not affect the GDPRInitialSearchFieldType).",
            privileges: DBAppSettingPrivileges.PrivaViaSetter, groups: DBAppSettingGroupEnum.GDPR);

        /// <summary>
        /// Determines whether we show a highlight of the text matched by the ITextSearchService
        /// </summary>
        public static readonly DBAppSetting<bool> GDPRShowHighlightOnTextSearchResult =
            new DBAppSetting<bool>(
            appSettingKey: "GDPRShowHighlightOnTextSearchResult",
            defaultValue: true,
            description: $"Determines if the result found by the ITextSearchService will highlight the content that matched the search string.",
            privileges: DBAppSettingPrivileges.PrivaViaSetter, groups: DBAppSettingGroupEnum.GDPR);

        /// <summary>
        /// Determines whether private dossiers is fetched/found by the search query
        /// </summary>
        public static readonly DBAppSetting<bool> GDPRSearchInPrivateDossiers =
            new DBAppSetting<bool>(
            appSettingKey: "GDPRSearchInPrivateDossiers",
            defaultValue: true,
            description: $"Determines if the search allows for finding private dossiers. This concerns both the exact and the text search - also notice previews of everything will be shown regardless of the users access.",
            privileges: DBAppSettingPrivileges.PrivaViaSetter, groups: DBAppSettingGroupEnum.GDPR);

        /// <summary>
        /// Exclude any dossier, document, endorsement etc. that has one of the listed access groups (accessGroupIds)
        /// </summary>
        public static readonly DBAppSetting<int[]> GDPRAccessGroupsToBeRespected =
            new DBAppSetting<int[]>(
            appSettingKey: nameof(GDPRAccessGroupsToBeRespected),
            defaultValue: null,
            description: $"A list of access groups (accessGroupIds) to be respected when performing GDPR searches, dossiers and cases that have one of these access groups will not be shown in GDPR searches.",
            privileges: DBAppSettingPrivileges.PrivaViaSetter, groups: DBAppSettingGroupEnum.GDPR);

        /// <summary>
        /// A comment for items (dossiers, documents, endorsements, etc.) that isn't included, should read e.g. 'This (dossier/document etc.) isn't included in the personal data request'
        /// </summary>
        public static readonly DBAppSetting<string> GDPRCommentForNotIncludedItemsInPublicDisclosure =
            new DBAppSetting<string>(
            appSettingKey: "GDPRCommentForNotIncludedItemsInPublicDisclosure",
            defaultValue: null,
            description: $"Determines the comment for items (dossiers, documents, endorsements etc.) that isn't included when going from personal data searches to personal data disclosures, if set to null or empty no comment will be added.",
            privileges: DBAppSettingPrivileges.PrivaViaSetter, groups: DBAppSettingGroupEnum.GDPR);

        /// <summary>
        /// Unlike the settings above, this one has no summary comment. Its default is false, so a
        /// disclosure lists only the dossiers the user included in the search. A case that was
        /// included without any of its dossiers then gets a single dossier, the first one found.
        /// When set to true, every dossier on each included case is fetched.
        /// </summary>
        public static readonly DBAppSetting<bool> GDPRFetchAllDossiersOnEachCaseWhenCreatingPersonalDataDisclosure =
            new DBAppSetting<bool>(
            appSettingKey: "GDPRFetchAllDossiersOnEachCaseWhenCreatingPersonalDataDisclosure",
            defaultValue: false,
            description: $"Determines whether we fetch and show all dossiers on each case that is included on personal data disclosures. If set to false we only show the dossiers the users has included in the personal data search, we show a single dossier (the first we find) for cases where the user has included the case but hasn't included any underlying dossiers.",
            privileges: DBAppSettingPrivileges.PrivaViaSetter, groups: DBAppSettingGroupEnum.GDPR);

    }
}
