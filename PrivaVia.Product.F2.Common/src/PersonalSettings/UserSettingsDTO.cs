/*
 * Carries a user's personal settings in both directions. The read side is PersonalSettingsDTO,
 * which bundles every setting kind plus favorites and related searches.
 * PersonalSettingsForTouchDTO takes four values out of F2UserSettings. Two save args classes carry
 * the same lists back, one of them with the F2UserSettings object too. UserSettingsDTO pairs
 * F2UserSettings with the cTube start-up flag.
 */
using PrivaVia.Product.F2.Common.F2UserSettings;

namespace PrivaVia.Product.F2.Common.PersonalSettings
{
	/// <summary>
	///  Objektet blir brukt for å legge til et JS variabel i catchupPageMaster.js for å gjøre brukeren i stand til å sjekke om det å vise
	///  cTube automatisk i Catch up
	/// </summary>
	public class UserSettingsDTO
	{
		/// <summary>
		/// The type is written with its namespace because the property has the same name as both
		/// the namespace and the class.
		/// </summary>
		public F2UserSettings.F2UserSettings F2UserSettings { get; set; }
		/// <summary>
		/// Spelled with a lowercase c, like PersonalSettingsDTO, whereas both save args use
		/// CTubeShowOnStartUp, so the member names differ by case between reading and saving.
		/// </summary>
		public bool                          cTubeShowOnStartUp     { get; set; }
	}

	/// <summary>
	/// Everything loaded for one user at once. Grid settings arrive as GridSettingsDTO here, while
	/// the save args take SaveGridSettingsArgs, so a loaded object can't be sent back as is.
	/// </summary>
	public class PersonalSettingsDTO
	{
		/// <summary>
		/// Leaves every member at its default: null lists and objects, and false for the flag.
		/// </summary>
		public PersonalSettingsDTO()
		{

		}

		/// <summary>
		/// Stores each argument in its matching property. The lists are kept by reference, not
		/// copied, so later changes the caller makes to them show up here.
		/// </summary>
		public PersonalSettingsDTO(F2UserSettings.F2UserSettings userSettings, System.Collections.Generic.List<GridSettings.GridSettingsDTO> allGridSettings, F2UserApplicationSettings userAppSettings, System.Collections.Generic.List<F2UserWindowSettings> userWindowSettings, System.Collections.Generic.List<F2UserListExpanded> userListExpanded, System.Collections.Generic.List<F2UserListSettingsDTO> userListSettings, System.Collections.Generic.List<F2UserFavoriteFields> userFavoriteFields, System.Collections.Generic.List<F2UserResultTypeSettings> userResultTypeSettings, System.Collections.Generic.List<F2UserSimplePreviewSettings> userSimplePreviewSettings, System.Collections.Generic.List<F2UserSearchGroupsSettings> userSearchGroupsSettings, bool cTubeShowOnStartupArg, System.Collections.Generic.List<FavoritesLists.FavoritesListDTO> favorites, System.Collections.Generic.List<F2RibbonSettingsDTO> userRibbonSettings, RelatedSearch.RelatedSearchesDTO relatedSearches)
		{
			UserSettings              = userSettings;
			AllGridSettings           = allGridSettings;
			UserAppSettings           = userAppSettings;
			UserWindowSettings        = userWindowSettings;
			UserListExpanded          = userListExpanded;
			UserListSettings          = userListSettings;
			UserFavoriteFields        = userFavoriteFields;
			UserResultTypeSettings    = userResultTypeSettings;
			UserSimplePreviewSettings = userSimplePreviewSettings;
			UserSearchGroupsSettings  = userSearchGroupsSettings;
			// The argument is named with an Arg suffix, and the value is stored in the lowercase
			// cTubeShowOnStartUp member.
			this.cTubeShowOnStartUp   = cTubeShowOnStartupArg;
			Favorites                 = favorites;
			UserRibbonSettings        = userRibbonSettings;
			RelatedSearches           = relatedSearches;
		}

		public F2UserSettings.F2UserSettings UserSettings { get; set; }

		/// <summary>
		/// Read shape of the grid settings; the save classes use SaveGridSettingsArgs instead.
		/// </summary>
		public System.Collections.Generic.List<GridSettings.GridSettingsDTO> AllGridSettings { get; set; }

		public F2UserApplicationSettings UserAppSettings { get; set; }

		public System.Collections.Generic.List<F2UserWindowSettings> UserWindowSettings { get; set; }

		public System.Collections.Generic.List<F2UserListExpanded> UserListExpanded { get; set; }

		public System.Collections.Generic.List<F2UserListSettingsDTO> UserListSettings { get; set; }

		public System.Collections.Generic.List<F2UserFavoriteFields> UserFavoriteFields { get; set; }

		public System.Collections.Generic.List<F2UserResultTypeSettings> UserResultTypeSettings { get; set; }

		public System.Collections.Generic.List<F2UserSimplePreviewSettings> UserSimplePreviewSettings { get; set; }

		public System.Collections.Generic.List<F2UserSearchGroupsSettings> UserSearchGroupsSettings { get; set; }

		/// <summary>
		/// Same flag as the constructor argument cTubeShowOnStartupArg.
		/// </summary>
		public bool cTubeShowOnStartUp { get; set; }

		/// <summary>
		/// Favorites appear only on this read object; neither save args class carries them.
		/// </summary>
		public System.Collections.Generic.List<FavoritesLists.FavoritesListDTO> Favorites { get; set; }

		public System.Collections.Generic.List<F2RibbonSettingsDTO> UserRibbonSettings { get; set; }

		/// <summary>
		/// Related searches also appear only here, not in either save args class.
		/// </summary>
		public RelatedSearch.RelatedSearchesDTO RelatedSearches { get; set; }
	}

	/// <summary>
	/// Only four values are taken from F2UserSettings. They are copied when the object is built, so
	/// later changes to the source object don't reach this one.
	/// </summary>
	public class PersonalSettingsForTouchDTO
	{
		/// <summary>
		/// Should every new fragment of a dossier send receipt
		/// </summary>
		public bool                                SecureSend                         { get; set; }
		/// <summary>
		/// Filled from F2UserSettings.DossierDefaultAttachementFormat, a member with a different
		/// name.
		/// </summary>
		public DossierOperations.DocumentAttachmentFormat DefaultAttachmentFormat            { get; set; }
		public F2UserSettings.DossierAccessControl AdditionalCaseWorkerDefaultAccessRights { get; set; }

		/// <summary>
		/// Whether cases manager timezone field should be used when viewing calendar in a certain case, 
		/// and informing where the case calendar event is located in relation to the other time zones.
		/// </summary>
		public bool UseTimeZones { get; set; }

		/// <summary>
		/// Reads userSettings straight away, so a null argument throws a NullReferenceException.
		/// With no parameterless constructor, this is the only way to build the object.
		/// </summary>
		public PersonalSettingsForTouchDTO(F2UserSettings.F2UserSettings userSettings)
		{
			SecureSend                         = userSettings.SecureSend;
			DefaultAttachmentFormat            = userSettings.DossierDefaultAttachementFormat;
			AdditionalCaseWorkerDefaultAccessRights = userSettings.AdditionalCaseWorkerDefaultAccessRights;
			UseTimeZones                       = userSettings.UseTimeZones;
		}
	}

	/// <summary>
	/// All settings for a user.
	/// </summary>
	public class SavePersonalSettingsForUserArgs
	{
		/// <summary>
		/// Save request with no F2UserSettings object; SaveAndReturnPersonalSettingsForUserArgs
		/// adds one as its first member.
		/// </summary>
		public System.Collections.Generic.List<GridSettings.SaveGridSettingsArgs> GridSettings { get; set; }

		public F2UserApplicationSettings UserAppSettings { get; set; }

		public System.Collections.Generic.List<F2UserWindowSettings> UserWindowSettings { get; set; }

		public System.Collections.Generic.List<F2UserListExpanded> UserListExpanded { get; set; }

		public System.Collections.Generic.List<F2UserListSettingsDTO> UserListSettings { get; set; }

		public System.Collections.Generic.List<F2UserFavoriteFields> UserFavoriteFields { get; set; }

		public System.Collections.Generic.List<F2UserResultTypeSettings> UserResultTypeSettings { get; set; }

		public System.Collections.Generic.List<F2UserSimplePreviewSettings> UserSimplePreviewSettings { get; set; }

		public System.Collections.Generic.List<F2UserSearchGroupsSettings> UserSearchGroupsSettings { get; set; }

		/// <summary>
		/// Capital C here, unlike the lowercase cTubeShowOnStartUp on the read DTOs.
		/// </summary>
		public bool CTubeShowOnStartUp { get; set; }

		public System.Collections.Generic.List<F2RibbonSettingsDTO> UserRibbonSettings { get; set; }

		/// <summary>
		/// Marked obsolete so that direct calls in code raise a compiler warning, while a
		/// serializer can still build the object through this public constructor.
		/// </summary>
		[System.Obsolete("For serialization only")]
		public SavePersonalSettingsForUserArgs() { }

		/// <summary>
		/// Takes its arguments in the same order as the properties and stores the lists by
		/// reference.
		/// </summary>
		public SavePersonalSettingsForUserArgs(System.Collections.Generic.List<GridSettings.SaveGridSettingsArgs> gridSettings, F2UserApplicationSettings userAppSettings, System.Collections.Generic.List<F2UserWindowSettings> userWindowSettings, System.Collections.Generic.List<F2UserListExpanded> userListExpanded, System.Collections.Generic.List<F2UserListSettingsDTO> userListSettings, System.Collections.Generic.List<F2UserFavoriteFields> userFavoriteFields, System.Collections.Generic.List<F2UserResultTypeSettings> userResultTypeSettings, System.Collections.Generic.List<F2UserSimplePreviewSettings> userSimplePreviewSettings, System.Collections.Generic.List<F2UserSearchGroupsSettings> userSearchGroupsSettings, bool cTubeShowOnStartupArg, System.Collections.Generic.List<F2RibbonSettingsDTO> userRibbonSettings)
		{
			GridSettings              = gridSettings;
			UserAppSettings           = userAppSettings;
			UserWindowSettings        = userWindowSettings;
			UserListExpanded          = userListExpanded;
			UserListSettings          = userListSettings;
			UserFavoriteFields        = userFavoriteFields;
			UserResultTypeSettings    = userResultTypeSettings;
			UserSimplePreviewSettings = userSimplePreviewSettings;
			UserSearchGroupsSettings  = userSearchGroupsSettings;
			// The start-up flag from the lowercase-named argument goes into the capital-C
			// property.
			CTubeShowOnStartUp        = cTubeShowOnStartupArg;
			UserRibbonSettings        = userRibbonSettings;
		}
	}

	/// <summary>
	/// All settings for a user.
	/// </summary>
	public class SaveAndReturnPersonalSettingsForUserArgs
	{
		/// <summary>
		/// Some settings (like filtering, sorting, column order and width for search lists) can be saved from
		/// both "Min profil" and directly in the grids toolbars (click "Defaults"). Those settings are available
		/// as a separate key so they can be fetched/presented separately. Settings saved in the toolbars are now
		/// also marked as no roaming default so any default set in "Min profil" will be used instead. Setting a default
		/// in the toolbar from now on will result in two db rows; one for roaming and one not. If a roaming default is
		/// found that is used.
		/// </summary>
		public F2UserSettings.F2UserSettings UserSettings { get; set; }

		/// <summary>
		/// Save shape of the grid settings, the same type as in SavePersonalSettingsForUserArgs.
		/// </summary>
		public System.Collections.Generic.List<GridSettings.SaveGridSettingsArgs> GridSettings { get; set; }

		public F2UserApplicationSettings UserAppSettings { get; set; }

		public System.Collections.Generic.List<F2UserWindowSettings> UserWindowSettings { get; set; }

		public System.Collections.Generic.List<F2UserListExpanded> UserListExpanded { get; set; }

		public System.Collections.Generic.List<F2UserListSettingsDTO> UserListSettings { get; set; }

		public System.Collections.Generic.List<F2UserFavoriteFields> UserFavoriteFields { get; set; }

		public System.Collections.Generic.List<F2UserResultTypeSettings> UserResultTypeSettings { get; set; }

		public System.Collections.Generic.List<F2UserSimplePreviewSettings> UserSimplePreviewSettings { get; set; }

		public System.Collections.Generic.List<F2UserSearchGroupsSettings> UserSearchGroupsSettings { get; set; }

		/// <summary>
		/// Capital C, matching SavePersonalSettingsForUserArgs.
		/// </summary>
		public bool CTubeShowOnStartUp { get; set; }

		public System.Collections.Generic.List<F2RibbonSettingsDTO> UserRibbonSettings { get; set; }

		/// <summary>
		/// Kept for serializers; the Obsolete attribute makes the compiler warn on direct calls.
		/// </summary>
		[System.Obsolete("For serialization only")]
		public SaveAndReturnPersonalSettingsForUserArgs() { }

		/// <summary>
		/// Takes the same arguments in the same order as SavePersonalSettingsForUserArgs, with
		/// userSettings added in front, so converting between the two classes only adds or drops
		/// that first argument.
		/// </summary>
		public SaveAndReturnPersonalSettingsForUserArgs(F2UserSettings.F2UserSettings userSettings, System.Collections.Generic.List<GridSettings.SaveGridSettingsArgs> gridSettings, F2UserApplicationSettings userAppSettings, System.Collections.Generic.List<F2UserWindowSettings> userWindowSettings, System.Collections.Generic.List<F2UserListExpanded> userListExpanded, System.Collections.Generic.List<F2UserListSettingsDTO> userListSettings, System.Collections.Generic.List<F2UserFavoriteFields> userFavoriteFields, System.Collections.Generic.List<F2UserResultTypeSettings> userResultTypeSettings, System.Collections.Generic.List<F2UserSimplePreviewSettings> userSimplePreviewSettings, System.Collections.Generic.List<F2UserSearchGroupsSettings> userSearchGroupsSettings, bool cTubeShowOnStartupArg, System.Collections.Generic.List<F2RibbonSettingsDTO> userRibbonSettings)
		{
			UserSettings              = userSettings;
			GridSettings              = gridSettings;
			UserAppSettings           = userAppSettings;
			UserWindowSettings        = userWindowSettings;
			UserListExpanded          = userListExpanded;
			UserListSettings          = userListSettings;
			UserFavoriteFields        = userFavoriteFields;
			UserResultTypeSettings    = userResultTypeSettings;
			UserSimplePreviewSettings = userSimplePreviewSettings;
			UserSearchGroupsSettings  = userSearchGroupsSettings;
			CTubeShowOnStartUp        = cTubeShowOnStartupArg;
			UserRibbonSettings        = userRibbonSettings;
		}
	}
}
