/*
 * Creates saved searches together with their optional grid layouts and list settings for the
 * current user. The handlers are built in the constructor with the user resolved at that moment.
 * The saved search's id drives the ids of every related setting, and the stored grid settings are
 * read back to return them to the caller.
 */
using PrivaVia.Product.F2.Common.GridSettings;
using PrivaVia.Product.F2.Common.F2UserSettings;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.F2.Services
{
    public class SavedSearchService
    {
        private readonly SavedSearchHandler SavedSearchHandler;
        protected EsdhUserInfo UserInfo { get { return ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo; } }
        private readonly F2UserListSettingsHandler UserListSettingsHandler;
        private readonly GridSettingsHandler GridSettingsHandler;

        public SavedSearchService()
		{
			SavedSearchHandler = new SavedSearchHandler();
            // Both settings handlers are bound to the user current when the service is
            // constructed. A long-lived instance keeps that user even if the context changes.
            UserListSettingsHandler = new F2UserListSettingsHandler(this.UserInfo);
            GridSettingsHandler = new GridSettingsHandler(this.UserInfo);
    }
		
		// Methods
		
		#region "CreateSavedSearch"
		/// <summary>
        /// Returns the new api version of the saved search because the user may want to move directly to the new search.
		/// </summary>
		public Product.F2.Common.SavedSearches.CreateSavedSearchDTO CreateSavedSearch(Product.F2.Common.SavedSearches.NewSavedSearchArgs args)
		{
            // Only args itself is checked. Its individual fields may be null and are tested below.
            Condition.Requires(args, nameof(args)).IsNotNull();
            var savedSearch = SavedSearchHandler.CreateSavedSearch(args.DocId, args.Title, args.SearchArgumentsXml, orgId: args.OrgId);

            // Ties all related settings to the search. For search id 42, this gives "List_42", a
            // main grid id of GridName + "_List_42", and "DossierGrid_List_42" for the case
            // dossier grid.
            var settingsId = $"List_{savedSearch.Id}";

            GridSettings gridSettings = null;
            if (args.LayoutSettingsXml != null)
            {
                gridSettings = new GridSettings(args.GridName, args.LayoutSettingsXml.OuterXml, args.AutoGrouping, args.ShowGrouping, args.GridName + "_" + settingsId);
                // The flag is the inverse of IsPersonalSearch, so layouts for non-personal
                // searches are created as shared.
                GridSettingsHandler.CreateGridSettings(gridSettings, !args.IsPersonalSearch);
            }

            GridSettings caseSearchGridSettings = null;
            if (args.CaseDossierLayoutSetttingsXml != null)
            {
                caseSearchGridSettings = new GridSettings("DossierGrid", args.CaseDossierLayoutSetttingsXml.OuterXml,
                    args.CaseDossierAutoGrouping, args.CaseDossierShowGrouping, "DossierGrid_" + settingsId);
                GridSettingsHandler.CreateGridSettings(caseSearchGridSettings, !args.IsPersonalSearch);
            }

            if (args.UserListSettings != null)
            {
                // The incoming DTO is changed in place to point at the new search before it is
                // saved for all users.
                args.UserListSettings.ListId = settingsId;
                UserListSettingsHandler.SaveListSettingsForAllUsers(new System.Collections.Generic.List<F2UserListSettingsDTO>() { args.UserListSettings });
            }

            var savedSearchId = savedSearch.Id;
	        // Grid settings are only read back and returned when they were created and DocId is
	        // set; otherwise the DTO carries null for that grid.
	        var gridSettingsMainGrid = gridSettings != null && args.DocId != null ? GridSettingsHandler.Get(gridSettings.Id).ToDTO : null;
            var caseSearchGridSettingsDossierGrid = caseSearchGridSettings != null && args.DocId != null ? GridSettingsHandler.Get(caseSearchGridSettings.Id).ToDTO : null;
            return new Product.F2.Common.SavedSearches.CreateSavedSearchDTO(savedSearchId, gridSettingsMainGrid, caseSearchGridSettingsDossierGrid);
        }
		#endregion

	} // End of the class
}
