using PrivaVia.DBAppSettings;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.MergeParty
{

	/// <summary>
	/// Settings for "merge to case parties". The DB settings flagged ApplicationRestart only take
	/// effect after a restart.
	/// </summary>
	public static class MergePartyAppSettings
	{

		/// <summary>
		/// Enables removal of original dossier from case when choosing "Merge to case parties" in the case tab.
		/// </summary>
		public static readonly AppSetting<bool> RemoveOriginalDossierFromCaseByDefault = new AppSetting<bool>(
			"MergeParty.RemoveOriginalDossierFromCaseByDefault",
			defaultValue: false,
			onParseFailed: null,
			emptyIsDefault: false
		);

		/// <summary>
		/// Enables removing the original (merging) dossier from the case when using merge to case parties. 
		/// </summary>
		public static readonly DBAppSetting<bool> AllowUnlinkCaseFromDossier = new DBAppSetting<bool>(
			"AllowUnlinkCaseFromDossier",
			defaultValue: false,
			description: "Enables removing the original (merging) dossier from the case when using merge to case parties.",
			privileges: DBAppSettingPrivileges.PrivaViaSetter, groups: DBAppSettingGroupEnum.MergeToCaseParties, flags: DBAppSettingFlagEnum.RequiresRestart, onParseFailed: null, emptyIsDefault: false, logErrorIfNoItemInDataBase: true);

		/// <summary>
		/// Enables check box, allowing users to send dossiers after being merged by 'merge to case parties'.
		/// </summary>
		public static readonly DBAppSetting<bool> SendToRecipientsAfterMergingIsEnabled = new DBAppSetting<bool>(
			"SendToRecipientsAfterMergingIsEnabled",
			defaultValue: false,
			description: "Enable check box, allowing users to send dossiers after being merged by 'merge to case parties'.",
			privileges: DBAppSettingPrivileges.PrivaViaSetter, groups: DBAppSettingGroupEnum.MergeToCaseParties, flags: DBAppSettingFlagEnum.RequiresRestart, onParseFailed: null, emptyIsDefault: false, logErrorIfNoItemInDataBase: true);

		/// <summary>
		/// ExternalId for the keyword to be automatically added to dossier when it is removed from a case by merge to case parties.   
		/// </summary>
		public static readonly DBAppSetting<string> DossierMergedToCasePartiesKeyword = new DBAppSetting<string>(
			"DossierMergedToCasePartiesKeyword",
			defaultValue: null,
			description: "ExternalId for the keyword to be automatically added to dossier when it is removed from a case by merge to case parties.",
			privileges: DBAppSettingPrivileges.PrivaViaSetter, groups: DBAppSettingGroupEnum.MergeToCaseParties, logErrorIfNoItemInDataBase: true);

		/// <summary>
		/// If true, will always assign the keyword configured by 'DossierMergedToCasePartiesKeyword' to dossiers when using merge to case parties.   
		/// </summary>
		public static readonly DBAppSetting<bool> AlwaysAssignKeywordToDossierIfMergedToCaseParties = new DBAppSetting<bool>(
			"AlwaysAssignKeywordToDossierIfMergedToCaseParties",
			defaultValue: false,
			description: "If true, will always assign the keyword configured by 'DossierMergedToCasePartiesKeyword' to dossiers when using merge to case parties.",
			privileges: DBAppSettingPrivileges.PrivaViaSetter, groups: DBAppSettingGroupEnum.MergeToCaseParties, logErrorIfNoItemInDataBase: true);

	}

}
