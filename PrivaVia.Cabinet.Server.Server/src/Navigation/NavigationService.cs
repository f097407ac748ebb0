/*
 * Builds the navigation data for the current user: favourites, folders, organisation trees, case
 * folder trees, meeting forums and grid settings. Most sub-services are created once in the
 * constructor and reused on every call, while the case and sub-folder methods create fresh
 * handlers per call. The current user is resolved from the container on each property read, and
 * licence information is read anew on each call to gate the licensed sections. GetNavigationDTO
 * fills only the sections whose flags are set, and delegates the party section to
 * GetNavigationOrganizationsDTO.
 */
using PrivaVia.Product.F2.Common.CurrentUser;
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CommonRequests;
using PrivaVia.Product.F2.Common.FavoritesLists;
using PrivaVia.Cabinet.Server.Server.ManagementCabinet;
using PrivaVia.Cabinet.Server.Server.MeetingOrganizer;
using PrivaVia.Product.F2.Common.Navigation;
using PrivaVia.Cabinet.Server.Server.PublicDisclosure;
using PrivaVia.Cabinet.Server.Server.SearchTemplates;
using PrivaVia.Product.F2.Common.FolderTrees;
using PrivaVia.Cabinet.Server.Server.DefaultUserSettings;
using PrivaVia.Product.F2.Common.GridSettings;
using PrivaVia.Cabinet.Server.Server.FavoritesLists;
using PrivaVia.F2.Messages;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Product.F2.Common.FolderTrees.CaseDossiers;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Cabinet.Server.Server.FolderTrees;
using PrivaVia.F2.License;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using PrivaVia.Product.F2.Common.PublicDisclosure;

namespace PrivaVia.Cabinet.Server.Server.Navigation
{
	public class NavigationService : INavigationService
	{
		private static readonly PrivaVia.Log.ILog Logger = PrivaVia.Log.LogManager.GetLogger(typeof(NavigationService));
		private static PrivaVia.Utility.LocalizeFormatDelegate _ = PrivaVia.Utility.FileLocalizer.Default.Localize;
		private PrivaVia.Cabinet.Server.Server.F2.SavedSearchHandler SavedSearchHandler;

		private FolderService FolderService;

		private FolderHandler FolderHandler;

		private PrivaVia.Cabinet.Server.Server.FavoritesLists.FavoritesListsService FavoritesListsService;

		private PrivaVia.Cabinet.Server.Server.ManagementCabinet.ManagementCabinetService ManagementCabinetService;

		private PrivaVia.Cabinet.Server.Server.MeetingOrganizer.AgendaMeetingService AgendaMeetingService;

		private PrivaVia.Cabinet.Server.Server.PersonalInbox.PersonalInboxService PersonalInboxService;

		private PrivaVia.Cabinet.Server.Server.PublicDisclosure.PublicDisclosureService PublicDisclosureService;

		private PrivaVia.Cabinet.Server.Server.SearchTemplates.SearchTemplatesService SearchTemplatesService;

		private PrivaVia.Cabinet.Server.Server.ApprovalProcess.Secretariat.SecretariatService SecretariatService;

		/// <summary>
		/// The property resolves the service from the container on every access, and nothing here
		/// caches it.
		/// </summary>
		public PrivaVia.Product.F2.Common.CurrentUser.ICurrentUserService CurrentUserService
		{
			get { 

	return PrivaVia.Castle.ObjectContainer.PrivaViaInstance.Resolve<PrivaVia.Product.F2.Common.CurrentUser.ICurrentUserService>(); }

		}

		private PrivaVia.Product.F2.Common.CurrentUser.ICurrentUserInformation CurrentUserInformation
		{
			get	{ 

	return CurrentUserService.Context; }
		}

		/// <summary>
		/// Each read goes through CurrentUserService and its Context again, so a method that uses
		/// it several times resolves the service several times.
		/// </summary>
		private EsdhUserInfo CurrentUserInfo
		{
			get { 

	return CurrentUserInformation.CurrentUserInfo; }
		}

		/// <summary>
		/// These instances live as long as this NavigationService and are shared by all of its
		/// calls.
		/// </summary>
		public NavigationService()
		{
			SavedSearchHandler = new PrivaVia.Cabinet.Server.Server.F2.SavedSearchHandler();

			FolderService = new FolderService();

			FolderHandler = new FolderHandler();

			FavoritesListsService = new PrivaVia.Cabinet.Server.Server.FavoritesLists.FavoritesListsService();

			ManagementCabinetService = new PrivaVia.Cabinet.Server.Server.ManagementCabinet.ManagementCabinetService();

			AgendaMeetingService = new PrivaVia.Cabinet.Server.Server.MeetingOrganizer.AgendaMeetingService();

			PersonalInboxService = new PrivaVia.Cabinet.Server.Server.PersonalInbox.PersonalInboxService();

			PublicDisclosureService = new PrivaVia.Cabinet.Server.Server.PublicDisclosure.PublicDisclosureService();

			SearchTemplatesService = new PrivaVia.Cabinet.Server.Server.SearchTemplates.SearchTemplatesService();

			SecretariatService = new PrivaVia.Cabinet.Server.Server.ApprovalProcess.Secretariat.SecretariatService();
		}

		public NavigationDTO GetNavigationDTO(GetNavigationDTOArgs args)
		{
			CuttingEdge.Conditions.ValidatorExtensions.IsNotNull(CuttingEdge.Conditions.Condition.Requires(args, "args"));
			LicenseInformation licenseInformation = new LicenseService().LicenseInformation;
			// A demo licence counts the same as a full licence for management cabinets.
			bool managementCabinetsLicensed = licenseInformation.ManagementCabinetsLicensed || licenseInformation.ManagementCabinetsDemoLicensed;
			NavigationDTO navigationDTO = new NavigationDTO();
			// HasFlag is true only when every bit of the given flag is set in TypeToUpdate; for
			// example Searches|Folders fills saved searches, search templates and folders, and
			// leaves cabinets, meetings and the other sections null.
			if (args.TypeToUpdate.HasFlag(TypesToUpdate.Searches))
			{
				navigationDTO.SavedSearches = this.SavedSearchHandler.GetSavedSearchesForUser(args.SavedSearchesArgs, CurrentUserInfo);
			}
			if (args.TypeToUpdate.HasFlag(TypesToUpdate.ApprovalSecretariat))
			{
				navigationDTO.SecretariatLists = SecretariatService.GetSecretariatLists();
			}
			if (args.TypeToUpdate.HasFlag(TypesToUpdate.Folders))
			{
				navigationDTO.Folders = this.FolderService.GetAllSubFoldersAndCases();
			}
			// Favourites are filled whatever the flags are.
			navigationDTO.Favorites = FavoritesListsService.GetUserFavorites();
			if (args.TypeToUpdate.HasFlag(TypesToUpdate.ManagementCabinet))
			{
				// When unlicensed, an empty selection is returned instead of null, so the client
				// still gets an object.
				navigationDTO.ManagementCabinets = (managementCabinetsLicensed ? this.ManagementCabinetService.GetCabinetSelection() : new PrivaVia.Product.F2.Common.ManagementCabinet.DTOs.CabinetSelectionDTO());
			}
			if (args.TypeToUpdate.HasFlag(TypesToUpdate.Meetings))
			{
				// Forums are sorted by Title here; the unlicensed case gives an empty list.
				navigationDTO.MeetingForums = (licenseInformation.AgendaModuleLicensed ? AgendaMeetingService.GetMeetingForums(args.MeetingForumsArgs).OrderBy((MeetingForum forum) => forum.Title).ToList<MeetingForum>() : new List<MeetingForum>());
			}
			if (args.TypeToUpdate.HasFlag(TypesToUpdate.PersonalInboxes))
			{
				navigationDTO.PersonalInboxes = this.PersonalInboxService.GetInboxes();
			}
			if (args.TypeToUpdate.HasFlag(TypesToUpdate.PublicDisclosures))
			{
				navigationDTO.PublicDisclosures = (licenseInformation.FullPublicDisclosureLicensed ? PublicDisclosureService.GetAllMyPublicDisclosures() : new List<FullPublicDisclosureSearchDTO>());
			}
			if (args.TypeToUpdate.HasFlag(TypesToUpdate.Parties))
			{
				navigationDTO.Organizations = GetNavigationOrganizationsDTO(args.OrganizationArgs);
			}
			// The same Searches flag also drives search templates, so saved searches and templates
			// are always refreshed together.
			if (args.TypeToUpdate.HasFlag(TypesToUpdate.Searches))
			{
				navigationDTO.SearchTemplates = this.SearchTemplatesService.GetSearchTemplatesSelection();
			}
			// Standard grid settings are always filled, with the caller's
			// LatestGridSettingsLastUpdated passed through, and each entry is mapped to its DTO.
			navigationDTO.StandardGridSettings = new GridSettingsHandler(this.CurrentUserInfo).GetSystemStandardGridSettings(args.LatestGridSettingsLastUpdated).Select((GridSettings gs) => gs.ToDTO).ToList<GridSettingsDTO>();
			return navigationDTO;
		}

		/// <summary>
		/// Works in two modes: with OnlyCurrentUnitAndSubUnits it returns just the tree of the
		/// user's organisation; otherwise it adds trees to one list in a fixed order (own,
		/// selected, other, external), sets the private node apart, and attaches the party search
		/// templates.
		/// </summary>
		public NavigationOrganizationsDTO GetNavigationOrganizationsDTO(NavigationOrganizationsArgs args)
		{
			CuttingEdge.Conditions.ValidatorExtensions.IsNotNull(CuttingEdge.Conditions.Condition.Requires(args, "args"));
			// This branch returns early, so every other include flag and PartySearchTemplates are
			// ignored; OrganizationId.Value throws if the user has no organisation id.
			if (args.OnlyCurrentUnitAndSubUnits)
			{
				return new NavigationOrganizationsDTO
				{ 
				Organizations = 
	EsdhPartyHandler.GetOrganizationTree(this.CurrentUserInfo.OrganizationId.Value, args.IncludeInactive) };
			}
			// The reference is the selected org id if one is given, else the user's authority id;
			// for example SubTreeReferenceOrgId null and AuthorityId 7 gives 7. AuthorityId.Value
			// is read only in that fallback case.
			int? orgReferenceId = new int?(args.SubTreeReferenceOrgId ?? this.CurrentUserInfo.AuthorityId.Value);
			NavigationOrganizationsDTO navigationOrganizationsDto = new NavigationOrganizationsDTO
			{
				Organizations = new List<OrganizationDTO>()
			};
			if (args.IncludeOwnAuthority && orgReferenceId.HasValue)
			{
				navigationOrganizationsDto.Organizations.AddRange(EsdhPartyHandler.GetOrganizationTree(orgReferenceId.Value, args.IncludeInactive));
			}
			if (args.IncludeSelectedAuthority)
			{
				// Without a selected org id this flag adds nothing.
				if (args.SubTreeReferenceOrgId.HasValue)
				{
					navigationOrganizationsDto.Organizations.AddRange(EsdhPartyHandler.GetOrganizationTree(args.SubTreeReferenceOrgId.Value, args.IncludeInactive));
				}
			}
			if (args.IncludeOtherAuthorities)
			{
				// Finds the top organisation above the user's organisation and adds its tree while
				// leaving out the subtree rooted at the user's authority id.
				int idForTopOrganization = EsdhOrganization.GetIdForTopOrganization(this.CurrentUserInfo.OrganizationId.Value);
				navigationOrganizationsDto.Organizations.AddRange(EsdhPartyHandler.GetOrganizationTreeExcludeSubTree(idForTopOrganization, args.IncludeInactive, this.CurrentUserInfo.AuthorityId.Value));
			}
			if (args.IncludeExternal)
			{
				// The external top organisation is added as a single node, not as a tree.
				navigationOrganizationsDto.Organizations.Add(EsdhPartyHandler.GetOrganization(EsdhOrganization.GetIdForExternalTopOrganization()));
			}
			if (args.IncludePrivate)
			{
				// The private organisation goes into PrivateTopNode rather than the list, and
				// stays unset when none is found; DocId.Value throws if the party has no doc id.
				EsdhParty externalOrganization = EsdhPartyHandler.GetPrivateExternalOrganization(this.CurrentUserInfo);
				if (externalOrganization != null)
				{
					navigationOrganizationsDto.PrivateTopNode = EsdhPartyHandler.GetOrganization(externalOrganization.DocId.Value);
				}
			}
			navigationOrganizationsDto.PartySearchTemplates = this.SearchTemplatesService.GetSearchTemplatesSelection().PartySearchTemplates;
			return navigationOrganizationsDto;
		}

		/// <summary>
		/// The guard runs before any fetch, so a disabled external node throws a
		/// ValidationException instead of returning children.
		/// </summary>
		public NavigationOrganizationsDTO GetNavigationSubOrganizationsDTO(NavigationSubOrganizationsArgs args)
		{
			CuttingEdge.Conditions.ValidatorExtensions.IsNotNull(CuttingEdge.Conditions.Condition.Requires(args, "args"));
			ThrowIfExpandingExternalPartyNodeIsDisabled(args.ParentDocId);
			return new NavigationOrganizationsDTO
			{ 
	Organizations = EsdhPartyHandler.GetSubOrganizations(args.ParentDocId, args.IncludeInactive) };
		}

		/// <summary>
		/// Returns TreeCaseDTO.Empty when the case cannot be read or has no folder link; otherwise
		/// it builds a root case node and nests one TreeCaseFolderDTO per case dossier folder.
		/// </summary>
		public TreeCaseDTO GetNavigationCaseDTO(GetNavigationCaseArgs args)
		{
			var f2Case = new CaseHandler().Read(args.CaseNodeId, false);

			if (f2Case == null)
				return TreeCaseDTO.Empty;

			// Only the first link is used; its parentId and NodeId are copied onto the root and
			// onto every nested folder node.
			var caseFolderLink = new LinkHandler().GetLinks(args.CaseNodeId).FirstOrDefault();

			if (caseFolderLink == null)
				return TreeCaseDTO.Empty;

			var structure = new FolderTreeHandler().GetCaseDossiersFolderStructure(args.CaseNodeId, false);
			var caseTreeDto = new TreeCaseDTO(caseFolderLink.parentId, f2Case.Title, TreeFolderTypes.TreeCase, caseFolderLink.NodeId, f2Case.F2CaseNumber, args.CaseNodeId, structure.LastUpdated);

			// Only CaseDossiersFolder items are turned into nodes; items of other types at any
			// level are skipped.
			AddFolders(caseTreeDto, structure.Folders.OfType<CaseDossiersFolder>().ToList());

			return caseTreeDto;

			// The local function captures caseFolderLink, f2Case, args and structure. It recurses
			// depth first, filling each folder's children before adding it to its parent, so
			// sibling order follows the source list.
			void AddFolders(TreeCaseBaseDTO target, List<CaseDossiersFolder> folders)
			{
				foreach (var folder in folders)
				{
					// ParentId.Value throws if a case dossier folder has no parent id.
					TreeCaseFolderDTO innerTarget = new TreeCaseFolderDTO(caseFolderLink.parentId, folder.Name, TreeFolderTypes.TreeCaseFolder, caseFolderLink.NodeId, f2Case.F2CaseNumber, args.CaseNodeId, structure.LastUpdated, folder.Id, folder.ParentId.Value);
					AddFolders(innerTarget, folder.FolderItems.OfType<CaseDossiersFolder>().ToList());
					target.Items.Add(innerTarget);
				}
			}
		}

		public GetNavigationFolderDTO GetNavigationSubFolders(GetNavigationFolderArgs args)
		{
			// A missing folder or an unsupported folder type is logged as a warning and gives
			// GetNavigationFolderDTO.Empty instead of an exception.
			var folder = new FolderHandler().Read(args.FolderNodeId);
			if (folder == null) {
				Logger.Warn($"Could not fetch folder with nodeId '{args.FolderNodeId}' as it doesnt exist");
				return GetNavigationFolderDTO.Empty;
			}
			if (!IsFolderType(folder.Type))
			{
				Logger.Warn($"Could not fetch folder with nodeId '{args.FolderNodeId}' as the type '{folder.Type}' is not supported");
				return GetNavigationFolderDTO.Empty;
			}
			// These are new service instances for this call, not the ones held in the fields.
			var subFolders = new FolderService().GetSubFolders(args.FolderNodeId, args.DefaultFolderType);
			var favorites = new FavoritesListsService().GetUserFavorites();
			return new GetNavigationFolderDTO(subFolders, favorites);
		}

		/// <summary>
		/// A null folder type is treated as a plain folder; the only types accepted are Normal,
		/// PersonalFolder, SharedFolder and Portfolio.
		/// </summary>
		internal static bool IsFolderType(Folder.FolderTypes? folderType)
		{
			return folderType == null ||
 											folderType == Folder.FolderTypes.Normal || 
 											folderType == Folder.FolderTypes.PersonalFolder || 
 											folderType == Folder.FolderTypes.SharedFolder || 
 											folderType == Folder.FolderTypes.Portfolio;
		}

		/// <summary>
		/// Unlike GetNavigationDTO, this method does not check flags, and it returns meeting forums
		/// in the order the service gives them, without sorting by title.
		/// </summary>
		public ChooseGridSettingsDTO GetChooseGridSettingsDTO(GetChooseGridSettingsDTOArgs args)
		{
			LicenseInformation licenseInformation = new LicenseService().LicenseInformation;
			return new ChooseGridSettingsDTO
			{
				SavedSearches = SavedSearchHandler.GetSavedSearchesForUser(args.SavedSearchesArgs, CurrentUserInfo),
				Folders = FolderHandler.GetFoldersTree(args.FoldersArgs),
				MeetingForums = licenseInformation.AgendaModuleLicensed ? AgendaMeetingService.GetMeetingForums(args.MeetingForumsArgs) : new List<MeetingForum>(),
				OtherGridSettings = new F2DefaultGridSettingsService().GetOtherGridSettings()
			};
		}

		/// <summary>
		/// Throws a ValidationException when the id is the external top organisation and expansion
		/// is disabled.
		/// </summary>
		private void ThrowIfExpandingExternalPartyNodeIsDisabled(long organizationId)
		{
			// Any id other than the external top organisation returns at once, so the setting is
			// read only for that node.
			if (organizationId != EsdhOrganization.GetIdForExternalTopOrganization())
			{
				return;
			}
			// The setting's value is read on each call that reaches this check.
			if (PartyAppSettings.ExpandExternalPartyNodeIsDisabled.Value)
			{
				throw new PrivaVia.ErrorHandling.ValidationException(_("Expanding the External party node has has been disabled by the system."));
			}
		}
	}
}
