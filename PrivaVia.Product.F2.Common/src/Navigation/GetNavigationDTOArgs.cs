using System;
using PrivaVia.Product.F2.Common.FolderTrees;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using PrivaVia.Product.F2.Common.SavedSearches;

namespace PrivaVia.Product.F2.Common.Navigation
{
    /// <summary>
    /// Arguments to GetNavigations that says what in the navigation to update.
    /// </summary>
    public class GetNavigationDTOArgs
    {
        /// <summary>
        /// Arguments for the saved searches/table views part of the navigation.
        /// </summary>
        public GetClientSavedSearchesArgs SavedSearchesArgs { get; set; }


        /// <summary>
        /// Arguments for the foldertree of the navigation.
        /// </summary>
        public GetFoldersTreeArgs FoldersArgs { get; set; }


        /// <summary>
        /// Arguments for the meeting forums part of the navigation.
        /// </summary>
        public GetMeetingForumsArgs MeetingForumsArgs { get; set; }


        /// <summary>
        /// Arguments for the organizations/parties part of the navigation.
        /// </summary>
        public NavigationOrganizationsArgs OrganizationArgs { get; set; }


        /// <summary>
        /// Says what type of navigation information to fetch. 
        /// </summary>
        public TypesToUpdate TypeToUpdate { get; set; }


        /// <summary>
        /// When the latest gridSettings was updated in the session. This is used
        /// to avoid sending that large chunk of data back to the cleint if they already have the latest information.
        /// </summary>
        public DateTime? LatestGridSettingsLastUpdated { get; set; }


        /// <summary>
        /// Defaults to fetching every navigation part, so a caller that does not set TypeToUpdate
        /// gets the whole navigation.
        /// </summary>
        public GetNavigationDTOArgs()
        {
            TypeToUpdate = TypesToUpdate.All;
        }
    }
}
