/*
 * Holds the result of reading a license: the customer name, one bool per licensed feature, a few
 * numeric limits and the set of enabled feature keys. F2LicenseFileHandler.ReadFromFile creates
 * and fills it. A bare instance is also what ReadFromFile returns when the file is missing or
 * fails verification, so every default here means unlicensed.
 */
using System.Collections.Generic;

namespace PrivaVia.F2.License
{
	/// <summary>
	/// Yields information and settings available in license files for F2.
	/// </summary>
	public class LicenseInformation
	{
		/// <summary>
		/// Sets nothing beyond the property initializers. A new instance therefore has all flags
		/// false, the customer name and int? limits null, the int counts 0 and EnabledFeatures
		/// empty.
		/// </summary>
		public LicenseInformation()
		{ }

		/// <summary>
		/// Raw text of the LicensedTo key, or of Kunde when LicensedTo is absent; null when neither
		/// key is present.
		/// </summary>
		public string F2CustomerName { get; set; }

		/// <summary>
		/// Each bool flag is true when its key's value is yes or ja in any case, or a yyyy-MM-dd
		/// date still in the future, as decided by F2LicenseFileHandler.SettingToBool.
		/// </summary>
		public bool AgendaModuleLicensed { get; set; }
		public bool PartyTypesLicensed { get; set; }
		public bool ProgressCodesLicensed { get; set; }
		public bool TemplateMergingLicensed { get; set; }

		public bool AdvancedDocumentProductionLicensed { get; set; }

		public bool TaskManagementLicensed { get; set; }

		public bool CSearchLicensed { get; set; }

		#region aktindsigt
		public bool PublicDisclosureLicensed { get; set; }
		public bool PublicDisclosureExcelLicensed { get; set; }
		public bool FullPublicDisclosureLicensed { get; set; }
		#endregion aktindsigt

		#region F2Manager
		public bool ManagerLicensed { get; set; }
		public bool ManagerInAppAnnotationsLicensed { get; set; }
		public bool ManagerPdfSearchLicensed { get; set; }
		public bool ManagerCalendarIntegrationLicensed { get; set; }
		public bool ManagerApprovalProcessSecretariatLicensed { get; set; }
		public bool ManagerApprovalProcessesHistoryLicensed { get; set; }
		#endregion F2Manager

		public bool CShareLicensed { get; set; }

		#region CPR
		public bool CPRIntegrationLicensed { get; set; }
		#endregion

		public bool OfficeMetaDataRemoverLicensed { get; set; }

		public bool ApprovalProcessLicensed { get; set; }

		public bool DocumentAccessLicensed { get; set; }

		public bool M4IntegrationLicensed { get; set; }
		public bool OutputManagerLicensed { get; set; }

		public bool ExternalRequisitionsLicensed { get; set; }

		#region BOM
		public bool BOMLicensed { get; set; }
		#endregion BOM

		public bool DigitalMailLicensed { get; set; }
		public bool M4MailLicensed { get; set; }

		public bool TimeTrackingLicensed { get; set; }

		#region ManagementCabinets
		public bool ManagementCabinetsLicensed { get; set; }
		public bool ManagementCabinetsDemoLicensed { get; set; }
		#endregion

		public bool SendDistributedRequisitionsLicensed { get; set; }
		public bool ReceiveDistributedRequisitionsLicensed { get; set; }

		public bool SharedMailboxesLicensed { get; set; }
		public bool AccessLimitationOnPartiesLicensed { get; set; }
		public bool RelatedSearchesLicensed { get; set; } //Relaterede søgninger (sagsviderestilling)

		#region GDPR features
		public bool GDPRLicensed { get; set; }
        #endregion GDPR features

        #region X+
        /// <summary>
        /// Null when the file has neither MaxNumberOfUsers nor AntalLicenserMax; otherwise the
        /// parsed integer. No relation to NumberOfUsersWarningLimit is checked here.
        /// </summary>
        public int? MaxNumberOfUsersLicensed { get; set; }
		public int? NumberOfUsersWarningLimit { get; set; }
		public bool PublicDisclosureDuplicateRemovalLicensed { get; set; }
		public bool CaseTemplatesLicensed { get; set; }
		public bool CaseTemplatesDialogLicensed { get; set; }
		public bool CaseExportLicensed { get; set; }
		public bool CaseImportLicensed { get; set; }
		/// <summary>
		/// A plain int. ReadFromFile sets it to 1 when the key is missing, while a fresh instance
		/// keeps 0.
		/// </summary>
		public int AllowedNumberOfAuthoritiesLicensed { get; set; }
		#endregion X+

		public bool PublicF2ServiceLicensed { get; set; }
		public bool AutomaticApprovalAnswerCreationLicensed { get; set; }
		public bool SignatureMergingLicensed { get; set; }
		public bool NgDPLicensed { get; set; }

		#region IntuneSupport
		public bool ManagerIntuneLicensed { get; set; }
		public bool TouchIntuneLicensed { get; set; }

		#endregion IntuneSupport

		public bool CleaningListsLicensed { get; set; }

		public bool OfficeOnlineIntegrationLicensed { get; set; }

		public bool F2D2Licensed { get; set; }
		public bool ArtifactIntegrationLicensed { get; set; }

		public bool OnBehalfOfOverviewLicensed { get; set; }

		public bool UsersRolesPrivilegesSecurityGroupsLicensed { get; set; }

		public bool EmptyCaseLicensed { get; set; }
		public bool EmployeeExitLicensed { get; set; }

		#region Servicebygger

		/// <summary>
		/// These flags lack the Licensed suffix but are read the same way, each from a key equal to
		/// its property name.
		/// </summary>
		public bool ServiceBuilderTaskGuide { get; set; }
		public bool ServiceBuilderManagementCabinet { get; set; }
		public bool ServiceBuilderSelfService { get; set; }
		public bool ServiceBuilderDTS { get; set; }
		public bool ServiceBuilderAnalytics { get; set; }
		public bool ServiceBuilderTaskFields { get; set; }
		/// <summary>
		/// 0 when the key is absent, both after ReadFromFile and on a fresh instance.
		/// </summary>
		public int NumberOfActiveServiceBuildersAllowed { get; set; }

		#endregion Servicebygger

		public bool F2AIAssistantLicensed { get; set; }
		/// <summary>
		/// Likewise 0 when the AllowedF2AIAssistantUsers key is absent.
		/// </summary>
		public int AllowedF2AIAssistantUsers { get; set; }
		public bool F2AIAssistantAdminCanEditPromptsLicensed { get; set; }

		public bool F2AnalyticsExtendedUserAccessLicensed { get; set; }

		public bool AnonymizeDocumentsIntegrationLicensed { get; set; }

		public bool UserAdministrationControlLicensed { get; set; }
		public bool DossierShareDocumentLicensed { get; set; }

		public bool WebTabsLicensed { get; set; }
		public bool DelayedInboxLicensed { get; set; }
		public bool F2MessengerLicensed { get; set; }

		/// <summary>
		/// Starts as an empty set with the default case-sensitive comparer. ReadFromFile replaces
		/// it with a case-insensitive set of every key whose value reads as true, including keys
		/// that no property above covers.
		/// </summary>
		public HashSet<string> EnabledFeatures { get; set; } = new HashSet<string>();
	}
}
