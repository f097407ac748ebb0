using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using static PrivaVia.Product.F2.Common.F2Case;

namespace PrivaVia.Cabinet.Server.Server.Case
{
    /// <summary>
    /// Handler class for storing and retrieving application settings for the cases.
    /// </summary>
    public class CaseAppSettings
    {
        /// <summary>
        /// An application setting specifying if case extension data is enabled or not.
        /// </summary>
        public static readonly DBAppSetting<bool> CaseExtensionDataEnabled = new DBAppSetting<bool>(
            "CaseExtensionDataEnabled",
            false,
            "Visibility of case extension fields\n\nTrue: Case extension data is enabled.\nFalse: Case extension data is disabled.",
            35, DBAppSettingGroupEnum.Case, DBAppSettingFlagEnum.Empty,
            false, null, AppSetting.TrimSetting.EnableTrim, false, false, true);

        /// <summary>
        /// An application setting specifying if keyword should be mandatory on cases or not.
        /// </summary>
        public static readonly DBAppSetting<bool> CaseKeywordMandatory = new DBAppSetting<bool>(
            "CaseKeywordMandatory",
            false,
            "Require keyword on cases.\n\nTrue: A case must have a keyword.\nFalse: A case is not required to have a keyword.",
            35, DBAppSettingGroupEnum.Case, DBAppSettingFlagEnum.Empty,
            false, null, AppSetting.TrimSetting.EnableTrim, false, false, true);

        /// <summary>
        /// An application setting specifying if allow multiple action codes or not.
        /// </summary>
        public static readonly DBAppSetting<bool> AllowMultipleActionCodes = new DBAppSetting<bool>(
            "AllowMultipleActionCodes",
            false,
            "Number of action codes for cases\n\nTrue: A case can have multiple action codes.\nFalse: A case can have at most one action code.",
            35, DBAppSettingGroupEnum.Case, DBAppSettingFlagEnum.Empty,
            false, null, AppSetting.TrimSetting.EnableTrim, false, false, true);

        /// <summary>
        /// An application setting specifying if keywords of the dossier are copied to a new case.
        /// </summary>
        public static readonly DBAppSetting<bool> CopyKeywordToCase = new DBAppSetting<bool>(
            "CopyKeywordToCase",
            false,
            "Copying of keywords from dossier to case\n\nTrue: A new case gets keywords from the dossier copied over.\nFalse: A new case does not get keywords from the dossier copied over.",
            35, DBAppSettingGroupEnum.Case, DBAppSettingFlagEnum.Empty,
            false, null, AppSetting.TrimSetting.EnableTrim, false, false, true);

        /// <summary>
        /// An application setting specifying if case editing is not limited to members of the responsible unit.
        /// </summary>
        public static readonly DBAppSetting<bool> DisableCanEditCaseResponsibleCheck = new DBAppSetting<bool>(
            "DisableCanEditCaseResponsibleCheck",
            false,
            "Limiting case editing to responsible unit\n\nTrue: Case editing is not limited to members of the responsible unit.\nFalse: Case editing is limited to members of the responsible unit.",
            35, DBAppSettingGroupEnum.Case, DBAppSettingFlagEnum.Empty,
            false, null, AppSetting.TrimSetting.EnableTrim, false, false, true);

        /// <summary>
        /// An application setting specifying if case access restriction should be able to be read access.
        /// </summary>
        public static readonly DBAppSetting<bool> EnableCaseReadAccessRestriction = new DBAppSetting<bool>(
            "EnableCaseReadAccessRestriction",
            false,
            "Enables the possibility to set read (not write) access on case access restriction\n\nTrue: Parties in case access restriction can be marked as readonly. Giving them only read access to the case and those of its' dossiers that inherit the case access unless otherwise given write access in the case's- or dossier's access restrictions.\nFalse: Parties in case access restrictions cannot be specified as read-only.",
            34, DBAppSettingGroupEnum.Case, DBAppSettingFlagEnum.Empty,
            false, null, AppSetting.TrimSetting.EnableTrim, false, false, true);

        /// <summary>
        /// An application setting specifying if action codes are restricted by the journal plan.
        /// </summary>
        public static readonly DBAppSetting<bool> EnforceActionCodeRequirements = new DBAppSetting<bool>(
            "EnforceActionCodeRequirements",
            true,
            "Restriction of action codes\n\nTrue: For a particular journal plan, only action codes from certain categories can be chosen.\nFalse: For a particular journal plan, any action code can be chosen.",
            35, DBAppSettingGroupEnum.Case, DBAppSettingFlagEnum.Empty,
            false, null, AppSetting.TrimSetting.EnableTrim, false, false, true);

        /// <summary>
        /// An application setting specifying if the action code field is hidden.
        /// </summary>
        public static readonly DBAppSetting<bool> HideActionCode = new DBAppSetting<bool>(
            "HideActionCode",
            false,
            "Visibility of the action code field\n\nTrue: The action code field for cases is hidden.\nFalse: The action code field for cases is shown.",
            35, DBAppSettingGroupEnum.Case, DBAppSettingFlagEnum.Empty,
            false, null, AppSetting.TrimSetting.EnableTrim, false, false, true);

        /// <summary>
        /// An application setting specifying if the disposal code field is hidden.
        /// </summary>
        public static readonly DBAppSetting<bool> HideDisposalCode = new DBAppSetting<bool>(
            "HideDisposalCode",
            false,
            "Visibility of the disposal code field\n\nTrue: The disposal code field for cases is hidden.\nFalse: The disposal code field for cases is shown.",
            35, DBAppSettingGroupEnum.Case, DBAppSettingFlagEnum.Empty,
            false, null, AppSetting.TrimSetting.EnableTrim, false, false, true);

        /// <summary>
        /// Whether only one keyword can be on cases by default
        /// </summary>
        public static readonly DBAppSetting<bool> MaxOneKeywordOnCase = new DBAppSetting<bool>(
            "MaxOneKeywordOnCase",
            true,
            "Number of keywords on cases\n\nTrue: A case can have at most one keyword.\n\nFalse: A case can have multiple keywords.",
            35, DBAppSettingGroupEnum.Case, DBAppSettingFlagEnum.Empty,
            false, null, AppSetting.TrimSetting.EnableTrim, false, false, true);

        /// <summary>
        /// Whether the case status field has semantics or is simply nominal
        /// </summary>
        public static readonly DBAppSetting<CaseStatusSemantics> CaseStatusSemantics = new DBAppSetting<CaseStatusSemantics>(
            "CaseStatusSemantics",
            PrivaVia.Product.F2.Common.F2Case.CaseStatusSemantics.None,
            "Use case semantics rules on cases.\n\nFull: A number of rules for the handling of cases are enforced based on the status field of a case.\nNone: The case status field is simply nominal.",
            35, DBAppSettingGroupEnum.Case, DBAppSettingFlagEnum.Empty,
            false, null, AppSetting.TrimSetting.EnableTrim, false, false, true);

        /// <summary>
        /// Whether seaching for cases in the case autocompleter will search the number column only
        /// </summary>
        public static readonly DBAppSetting<bool> SearchForCaseNumbersOnlyInCaseNumberColumn = new DBAppSetting<bool>(
            "SearchForCaseNumbersOnlyInCaseNumberColumn",
            true,
            "When searching for cases in the case autocompleter, case numbers are only looked up in the case number column of the relevant DB table (rather than also being looked up in the title column).",
            33, DBAppSettingGroupEnum.Case, DBAppSettingFlagEnum.RequiresRestart,
            false, null, AppSetting.TrimSetting.EnableTrim, false, false, false);

        /// <summary>
        /// Whether to use a journal plan on cases
        /// </summary>
        public static readonly DBAppSetting<UseJournalPlanEnum> UseJournalPlan = new DBAppSetting<UseJournalPlanEnum>(
            "UseJournalPlan",
            UseJournalPlanEnum.True,
            "Use journal plan on cases.\n\nTrue: The journal plan, action code, and disposal code fields on cases are shown.\nFalse: The journal plan, action code, and disposal code fields on cases are hidden.\nMandatory: The journal plan, action code, and disposal code fields on cases must be filled in on all cases. If the action or disposal code fields are hidden, they are no longer mandatory.",
            35, DBAppSettingGroupEnum.Case, DBAppSettingFlagEnum.Empty,
            false, null, AppSetting.TrimSetting.EnableTrim, false, false, true);

        /// <summary>
        /// Whether a report on the deleted items can be generated when deleting a case
        /// </summary>
        public static readonly DBAppSetting<bool> AllowGenerateReportOnCaseDeleted = new DBAppSetting<bool>(
            "AllowGenerateReportOnCaseDeleted",
            true,
            "Determines if the system supports creating a report on the items deleted for the delete case operation.",
            33, DBAppSettingGroupEnum.Case, DBAppSettingFlagEnum.Empty,
            false, null, AppSetting.TrimSetting.EnableTrim, false, false, true);

        /// <summary>
        /// Whether journal plans are limited to chosen authorities
        /// </summary>
        public static readonly DBAppSetting<bool> AuthorityLimitationOnJournalPlans = new DBAppSetting<bool>(
            "AuthorityLimitationOnJournalPlans",
            false,
            "Determines if journal plans are limited to chosen authorities.",
            35, DBAppSettingGroupEnum.Case, DBAppSettingFlagEnum.Empty,
            false, null, AppSetting.TrimSetting.EnableTrim, false, false, true);

        /// <summary>
        /// Whether the parent path of the action code is shown in the autocompleter tooltip
        /// </summary>
        public static readonly DBAppSetting<bool> ShowParentPathInActionCodeToolTip = new DBAppSetting<bool>(
            "ShowParentPathInActionCodeToolTip",
            false,
            "Set this to true to show the 'parent-path' of the actioncode in the autocompleter - tooltip.",
            DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.Case, DBAppSettingFlagEnum.Empty,
            false, null, AppSetting.TrimSetting.EnableTrim, false, false, true);

        /// <summary>
        /// Whether the parent path of the journal plan is shown in the autocompleter tooltip
        /// </summary>
        public static readonly DBAppSetting<bool> ShowParentPathInJournalPlanToolTip = new DBAppSetting<bool>(
            "ShowParentPathInJournalPlanToolTip",
            false,
            "Set this to true to show the 'parent-path' of the journalplan in the autocompleter-tooltip.",
            DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.Case, DBAppSettingFlagEnum.Empty,
            false, null, AppSetting.TrimSetting.EnableTrim, false, false, true);

        /// <summary>
        /// Whether the option to create a new case with the same metadata is shown
        /// </summary>
        public static readonly DBAppSetting<bool> CopyCaseVisible = new DBAppSetting<bool>(
            "CopyCaseVisible",
            false,
            "Set this to true to show the option 'Create new case with same metadata' in the right click menu of cases in the main window.",
            DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.Case, DBAppSettingFlagEnum.Empty,
            false, null, AppSetting.TrimSetting.EnableTrim, false, false, true);
    }
}
