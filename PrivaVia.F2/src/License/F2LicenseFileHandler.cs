/*
 * Turns a license file into a LicenseInformation object that holds feature flags, limits and the
 * customer name. ReadFromFile checks that the file exists and, unless told otherwise, that its key
 * verifies. If either check fails, it returns an empty LicenseInformation rather than throwing.
 * Otherwise the file is parsed into a key/value dictionary. Each property is filled through
 * ReadValue, which tries a key, then an optional second key, and hands the raw text to a
 * transform. Flags use SettingToBool, which accepts yes, ja or a future date, and counts use
 * ParseInt. EnabledFeatures collects every key in the file whose value reads as true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PrivaVia.Utility;

namespace PrivaVia.F2.License
{
	/// <summary>
	/// Parses the settings available in license files for F2.
	/// </summary>
	public class F2LicenseFileHandler
	{
		/// <summary>
		/// Reads a license file from a given path. If the file cannot be found or is invalid,
		/// a default LicenseInformation is returned.
		/// </summary>
		/// <param name="path">Path to the license file.</param>
		/// <param name="requireValidLicenseKey">If true, license key verification must succeed for values to be used. Use for production settings.</param>
		public LicenseInformation ReadFromFile(string path, bool requireValidLicenseKey = true)
		{
			// A missing file is not an error. The result is a fresh LicenseInformation with every
			// flag false, the int? limits null, the int counts 0 and an empty EnabledFeatures.
			if (!File.Exists(path))
				return new LicenseInformation();

			// Verification runs before parsing, so an unverified file contributes no values at
			// all. Passing false for requireValidLicenseKey skips this check and reads whatever
			// the file holds.
			if (requireValidLicenseKey && !LicenseFileHandler.VerifyLicenseFile(path))
				return new LicenseInformation();

			// Every property below is taken from this one dictionary, which maps each setting key
			// to its raw text.
			var licenseContent = LicenseFileHandler.ParseLicenseFile(path);

			// Each property reads its key and, where a second name is given, falls back to that
			// name when the first is absent. An absent key leaves the type's default: false for
			// flags, and null for the customer name and the int? limits. The exceptions are
			// AllowedNumberOfAuthorities, which becomes 1, and the other two int counts, which
			// become 0, through ?? on the null. EnabledFeatures runs SettingToBool over every key
			// in the file, not only the listed ones. So a key such as WebTabs with value yes lands
			// in the set, which matches without regard to case.
			var licInfo = new LicenseInformation
			{
				F2CustomerName = ReadValue(licenseContent, "LicensedTo", "Kunde", s => s),
				AgendaModuleLicensed = ReadValue(licenseContent, "Agenda", "Dagsorden"),
				PartyTypesLicensed = ReadValue(licenseContent, "PartyTypes", "Partstyper"),
				ProgressCodesLicensed = ReadValue(licenseContent, "ProgressCodes", "Statuskoder"),
				TemplateMergingLicensed = ReadValue(licenseContent, "TemplateMerging", "Skabelonfletning"),
				AdvancedDocumentProductionLicensed = ReadValue(licenseContent, "AdvancedDocumentProduction"),
				TaskManagementLicensed = ReadValue(licenseContent, "TaskGuides", "Sagsforløb"),
				CSearchLicensed = ReadValue(licenseContent, "cSearch"),
				PublicDisclosureLicensed = ReadValue(licenseContent, "PublicDisclosure", "Aktindsigt"),
				PublicDisclosureExcelLicensed = ReadValue(licenseContent, "PublicDisclosureExcelExport","ExcelEksport"),
				FullPublicDisclosureLicensed = ReadValue(licenseContent, "FullPublicDisclosure","UdvidetAktindsigt"),
				ManagerLicensed = ReadValue(licenseContent, "F2Manager"),
				ManagerInAppAnnotationsLicensed = ReadValue(licenseContent, "F2ManagerInAppAnnotations", "F2ManagerInAppAnnoteringer"),
				ManagerPdfSearchLicensed = ReadValue(licenseContent, "F2ManagerPdfSearch", "F2ManagerPdfSøgning"),
				ManagerCalendarIntegrationLicensed = ReadValue(licenseContent, "F2ManagerCalendarIntegration", "F2ManagerKalenderIntegration"),
				ManagerApprovalProcessSecretariatLicensed = ReadValue(licenseContent, "F2ManagerApprovalProcessSecretariat", "F2ManagerGodkendelsesSekretariat"),
				ManagerApprovalProcessesHistoryLicensed = ReadValue(licenseContent, "F2ManagerApprovalProcessesHistory", "F2ManagerGodkendelsesHistorik"),
				CShareLicensed = ReadValue(licenseContent, "CShare", "Webmøder"),
				CPRIntegrationLicensed = ReadValue(licenseContent, "CPR"),
				OfficeMetaDataRemoverLicensed = ReadValue(licenseContent, "OfficeMetaDataRemover"),
				ApprovalProcessLicensed = ReadValue(licenseContent, "ApprovalProcess", "Godkendelsesprocess"),
				DocumentAccessLicensed = ReadValue(licenseContent, "DocumentAccess"),
				M4IntegrationLicensed = ReadValue(licenseContent, "M4Integration"),
				OutputManagerLicensed = ReadValue(licenseContent, "OutputManager"),
				ExternalRequisitionsLicensed = ReadValue(licenseContent, "ExternalRequisitions"),
				BOMLicensed = ReadValue(licenseContent, "BOM"),
				DigitalMailLicensed = ReadValue(licenseContent, "DigitalMail"),
				M4MailLicensed = ReadValue(licenseContent, "M4Mail"),
				TimeTrackingLicensed = ReadValue(licenseContent, "TimeRegistration", "Timeregistrering"),
				ManagementCabinetsLicensed = ReadValue(licenseContent, "ManagementCabinets"),
				ManagementCabinetsDemoLicensed = ReadValue(licenseContent, "ManagementCabinetsDemo"),
				SendDistributedRequisitionsLicensed = ReadValue(licenseContent, "SendDistributedRequisitions"),
				ReceiveDistributedRequisitionsLicensed = ReadValue(licenseContent, "ReceiveDistributedRequisitions"),
				SharedMailboxesLicensed = ReadValue(licenseContent, "SharedMailboxes"),
				AccessLimitationOnPartiesLicensed = ReadValue(licenseContent, "AccessLimitationOnParties"),
				RelatedSearchesLicensed = ReadValue(licenseContent, "RelatedSearches"),
				GDPRLicensed = ReadValue(licenseContent, "GDPR"),
				MaxNumberOfUsersLicensed = ReadValue(licenseContent, "MaxNumberOfUsers", "AntalLicenserMax", ParseInt),
				NumberOfUsersWarningLimit = ReadValue(licenseContent, "NumberOfUsersWarningLimit", "AntalLicenserVedAdvarsel", ParseInt),
				PublicDisclosureDuplicateRemovalLicensed = ReadValue(licenseContent, "PublicDisclosureDuplicateRemoval"),
				CaseTemplatesLicensed = ReadValue(licenseContent, "CaseTemplates"),
				CaseTemplatesDialogLicensed = ReadValue(licenseContent, "CaseTemplatesDialog"),
				CaseExportLicensed = ReadValue(licenseContent, "CaseExport"),
				CaseImportLicensed = ReadValue(licenseContent, "CaseImport"),
				AllowedNumberOfAuthoritiesLicensed = ReadValue(licenseContent, "AllowedNumberOfAuthorities", null, ParseInt) ?? 1,
				PublicF2ServiceLicensed = ReadValue(licenseContent, "PublicF2Service"),
				AutomaticApprovalAnswerCreationLicensed = ReadValue(licenseContent, "AutomaticApprovalAnswerCreation"),
				SignatureMergingLicensed = ReadValue(licenseContent, "SignatureMerging"),
				NgDPLicensed = ReadValue(licenseContent, "NgDP"),
				ManagerIntuneLicensed = ReadValue(licenseContent, "F2ManagerIntune"),
				TouchIntuneLicensed = ReadValue(licenseContent, "F2TouchIntune"),
				CleaningListsLicensed = ReadValue(licenseContent, "CleaningLists"),
				OfficeOnlineIntegrationLicensed = ReadValue(licenseContent, "OfficeOnlineIntegration"),
				F2D2Licensed = ReadValue(licenseContent, "F2D2"),
				ArtifactIntegrationLicensed = ReadValue(licenseContent, "ArtifactIntegration"),
				OnBehalfOfOverviewLicensed = ReadValue(licenseContent, "Report_OnBehalfOfOverview"),
				UsersRolesPrivilegesSecurityGroupsLicensed = ReadValue(licenseContent, "Report_UsersRolesPrivilegesSecurityGroups"),
				EmptyCaseLicensed = ReadValue(licenseContent, "Report_EmptyCase"),
				EmployeeExitLicensed = ReadValue(licenseContent, "Report_EmployeeExit"),
				ServiceBuilderTaskGuide = ReadValue(licenseContent, "ServiceBuilderTaskGuide"),
				ServiceBuilderManagementCabinet = ReadValue(licenseContent, "ServiceBuilderManagementCabinet"),
				ServiceBuilderSelfService = ReadValue(licenseContent, "ServiceBuilderSelfService"),
				ServiceBuilderDTS = ReadValue(licenseContent, "ServiceBuilderDTS"),
				ServiceBuilderAnalytics = ReadValue(licenseContent, "ServiceBuilderAnalytics"),
				ServiceBuilderTaskFields = ReadValue(licenseContent, "ServiceBuilderTaskFields"),
				NumberOfActiveServiceBuildersAllowed = ReadValue(licenseContent, "NumberOfActiveServiceBuildersAllowed", null, ParseInt) ?? 0,
				F2AnalyticsExtendedUserAccessLicensed = ReadValue(licenseContent, "F2AnalyticsExtendedUserAccess"),
				F2AIAssistantLicensed = ReadValue(licenseContent, "F2AIAssistant"),
				AllowedF2AIAssistantUsers = ReadValue(licenseContent, "AllowedF2AIAssistantUsers", null, ParseInt) ?? 0,
				F2AIAssistantAdminCanEditPromptsLicensed = ReadValue(licenseContent, "F2AIAssistantAdminCanEditPrompts"),
				AnonymizeDocumentsIntegrationLicensed = ReadValue(licenseContent, "AnonymizeDocumentsIntegration"),
				UserAdministrationControlLicensed = ReadValue(licenseContent, "UserAdministrationControl"),
				DossierShareDocumentLicensed = ReadValue(licenseContent, "DossierShareDocument"),
				WebTabsLicensed = ReadValue(licenseContent, "WebTabs"),
				DelayedInboxLicensed = ReadValue(licenseContent, "DelayedInbox"),
				F2MessengerLicensed = ReadValue(licenseContent, "F2Messenger"),
				EnabledFeatures = licenseContent.Keys.Where(x => ReadValue(licenseContent, x)).ToHashSet(StringComparer.InvariantCultureIgnoreCase)
			};

			return licInfo;
		}

		/// <summary>
		/// Decides whether a raw setting counts as licensed. Text of the form yyyy-MM-dd is an
		/// expiry: it parses to midnight at the start of that day. The feature is on only while
		/// that moment is still ahead of the local clock, so it turns off as the day begins. Any
		/// other text is on only when it is yes or ja in any letter case. Everything else,
		/// including empty text, is off.
		/// </summary>
		private static bool SettingToBool(string value)
		{
			// With the invariant culture and no styles, only text shaped exactly like yyyy-MM-dd,
			// with no surrounding spaces, is treated as a date.
			if (DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime temp))
			{
				// The date must be strictly later than now; an equal or earlier moment means
				// expired.
				return temp > DateTime.Now;
			}

			// Lower-casing before comparing makes YES, Yes and ja match alike.
			return value.ToLower() == "yes" || value.ToLower() == "ja";
		}

		/// <summary>
		/// Used for the numeric limits. int.Parse accepts an optional sign and surrounding
		/// whitespace but throws on any other text or on overflow, and ReadFromFile does not catch
		/// that. The int? return type lets ReadValue's default(T) report an absent key as null.
		/// </summary>
		private static int? ParseInt(string value)
		{
			return int.Parse(value);
		}

		/// <summary>
		/// Boolean shortcut that routes the raw text through SettingToBool; an absent key gives
		/// false.
		/// </summary>
		private static bool ReadValue(Dictionary<string, string> dict, string name, string oldName = null)
		{
			return ReadValue(dict, name, oldName, SettingToBool);
		}

		/// <summary>
		/// Looks up name first and only then oldName, so when a file holds both, the first name's
		/// value wins. For example, a file with Agenda=no and Dagsorden=yes yields false. The
		/// transform runs only on a value that was found, so ParseInt never sees a missing key.
		/// </summary>
		private static T ReadValue<T>(Dictionary<string, string> dict, string name, string oldName, Func<string, T> transform)
		{
			if (dict.TryGetValue(name, out var value))
				return transform(value);

			// A null or empty oldName means there is no second name to try.
			if (!string.IsNullOrEmpty(oldName) && dict.TryGetValue(oldName, out var oldValue))
				return transform(oldValue);

			// default(T) is false for flags and null for string and int? results.
			return default(T);
		}
	}
}
