using System;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;
using System.ComponentModel;
namespace PrivaVia.Product.F2.Common
{
	/// <summary>
	/// Persisted in the RolePrivilege table; Id is assigned by the database on insert.
	/// </summary>
	[Relation("RolePrivilege")]
	[Serializable]
	public class RolePrivilege : GenericBase
	{
		[Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
		[NonUIProperty]
		public long Id { get; set; }

		public PrivilegeTypeType PrivilegeType { get; set; }
		public string Description { get; set; }
		public int TrustId { get; set; }
		/// <summary>
		/// Read-only lookup columns filled by subqueries against the foreign ids; they are not
		/// written back.
		/// </summary>
		[Mapping(Field.Derived, Sql = "SELECT trustName from TrustCode where Id=RolePrivilege.TrustId")]
		public string TrustName { get; set; }
		/// <summary>
		/// Decentral unit the privilege applies to
		/// </summary>
		public int? OrganizationId { get; set; }
		[Mapping(Field.Derived, Sql = "SELECT docTitle OrganizationTitle from Organization where OrganizationId=RolePrivilege.OrganizationId")]
		public string OrganizationTitle { get; set; }
		/// <summary>
		/// Group the privilege applies to
		/// </summary>
		public int? GroupId { get; set; }
		[Mapping(Field.Derived, Sql = "SELECT groupName from Groups where groupId=RolePrivilege.GroupId")]
		public string GroupName { get; set; }
		public bool LockedBySystem { get; set; }


		/// <summary>
		/// Values are stored as integers. Explicit numbers leave gaps, so existing members must
		/// never be renumbered or reordered. New members go at the end.
		/// </summary>
		[TypeConverter(typeof(EnumLocalizer))]
		public enum PrivilegeTypeType
		{
			ArchiveAccess,
			/// <summary>
			/// Implicit members count up from the previous explicit value, e.g.
			/// ReadAccessToAllDossiers is 9 and PartyEditor is 10.
			/// </summary>
			CaseCreator = 6,
			DistributionListEditor = 8,
			ReadAccessToAllDossiers,
			PartyEditor,
			CanEditExternalPartyId,
			SystemMessageAdministrator,
			CaseCloser,
			CaseReopener,
			ReassignAllDossiers,
			CPRSynchronizer,
			CSearchAccess,
			ChatNoteDeleter,
			TaskGuideChanger = 22,
			QualityStamper = 24,
			TeamCreator,
			ReassignAllCases,
			AccessInformationAccess,
			CannotAccessMeetingPlannerFromF2Manager,
			CannotAccessApprovalsFromF2Manager = 30,
			CannotAccessBookmarksFromF2Manager,
			/// <summary>
			/// This privilege deprecates the AccessInformationAccess privilege
			/// </summary>
			[Description("Decentral unit and user administrator")]
			UnitAdministrator = 32,
			/// <summary>
			/// May use the PrivaVia installer (after adding the permission once without this permission)
			/// </summary>
			PrivaViaInstaller,
			/// <summary>
			/// Set another user as PrivaViaSuperSetter, add the Updater privilege, PrivaViaSetter privilege, and the F2Setter privilege
			/// </summary>
			PrivaViaSuperSetter,
			/// <summary>
			/// Set another user as PrivaViaSuperSetter, add the Updater privilege, PrivaViaSetter privilege, and the F2Setter privilege
			/// </summary>
			PrivaViaSetter,
			F2Setter,
			PhraseAdministrator,
			CanAccessGDPRWithoutExtraAccess,
			/// <summary>
			/// Used when sending on behalf of a user, but where that user is not in the same group or the same organization as the current user,
			/// so when an authority is defined to allow him/her to send on behalf of anyone in the specified authority areas.
			/// </summary>
			CanSendOnBehalfOfAnyoneInAuthority,
			[Description("Layout administrator#Privileges")]
			LayoutAdministrator = 40,
			[Description("Search administrator#Privileges")]
			SearchAdministrator,
			[Description("Flag administrator#Privileges")]
			FlagAdministrator,
			[Description("Organizationtype administrator#Privileges")]
			OrganizationTypeAdministrator,
			[Description("F2 Analytics Administrator#Privileges")]
			AccessToCPort,
			[Description("Valuelist administrator#Privileges")]
			ValueListAdministrator,
			[Description("Progresscode administrator#Privileges")]
			ProgressCodeAdministrator,
			[Description("Keyword administrator#Privileges")]
			KeyWordAdministrator,
			[Description("Can import documents from the server#Privileges")]
			AccessToDriveImport = 48,
			[Description("Meeting forums administrator#Privileges")]
			MeetingForumsAdministrator,
			[Description("Template administrator#Privileges")]
			TemplateAdministrator,
			[Description("Impersonation administrator#Privileges")]
			ImpersonationAdministrator,
			[Description("Security group administrator#Privileges")]
			SecurityGroupAdministrator,
			[Description("Privilege administrator#Privileges")]
			MembershipsAdministrator,
			[Description("User administrator#Privileges")]
			UserAdministrator,
			[Description("Organization administrator#Privileges")]
			OrganizationAdministrator,
			[Description("Settings administrator#Privileges")]
			SettingsAdministrator,
			[Description("Extra e-mail administrator#Privileges")]
			ExtraEmailAdministrator,
			[Description("Can import parties#Privileges")]
			PartyImporter = 59,
			[Description("Can delete shared dossiers for everyone#Privileges")]
			CanDeleteSharedDossiersForEveryone,
			[Description("Can see parties with restricted access#Privileges")]
			CanSeePartiesWithLimittedAccess,
			[Description("Can replace one external party with another#Privileges")]
			CanReplaceExternalParties,
			[Description("Can edit case templates#Privileges")]
			CaseTemplatesEditor,
			[Description("Can delete cases#Privileges")]
			CanDeleteCases,
			[Description("No case help on save and send dossier#Privileges")]
			NoCaseHelpOnSaveAndSendDossier,
			[Description("Can export cases#Privileges")]
			CanExportCases,
			[Description("Can import cases#Privileges")]
			CanImportCases,
			[Description("Can access queue supervision#Privileges")]
			CanAccessQueueSupervision,
			[Description("Can access overrule approval#Privileges")]
			CanAccessOverruleApproval,
			[Description("Can use cleaning lists without extra access#Privileges")]
			CanUseCleaningListsWithoutExtraAccess,
			/// <summary>
			/// The text after '#' in these descriptions appears to be a localization context used
			/// by EnumLocalizer.
			/// </summary>
			[Description("[Deprecated]Limited Access to cPorts")]
			LimitedAccessToCports,
			[Description("Can upload files#privileges")]
			CanAccessArtifactUpload,
			[Description("Can edit select user properties#Privileges")]
			CanEditSelectUserProperties,
			[Description("F2AIAssistantAdmin")]
			F2AIAssistantAdmin,
			[Description("F2AIAssistantUser")]
			F2AIAssistantUser,
			[Description("UserAdministrationControlAdministrator")]
			UserAdministrationControlAdministrator,
			[Description("Can create and change dossiers#Privileges")]
			CreateChangeDossiers,
			[Description("Access to dossiers via case and dossier roles#Privileges")]
			AccessViaCaseDossierRole,
			[Description("Can view all units and users#Privileges")]
			OP_DOSSIER_UNITS_USERS_VIEW,
			[Description("Can create private external parties#Privileges")]
			CanCreatePrivateExternalParties,
			[Description("Maintenance super user#Privileges")]
			MaintenanceSuper,
			/// <summary>
			/// A user with this privilege finds only the security groups he is a member of when
			/// searching parties to give access to.
			/// </summary>
			AccessManageSearchOnlySecurityGroupsAreMemberOffIncaseOfNonAccessAdministrator,
			/// <summary>
			/// Archive searches of a user with this privilege never go through cSearch full-text search.
			/// </summary>
			[Description("Archive search without cSearch#Privileges")]
			RigGeneral,
		}
	}
}
