using System.Collections.Generic;
using PrivaVia.Product.F2.Common.ApprovalProcess.Secretariat;
using PrivaVia.Product.F2.Common.FavoritesLists;
using PrivaVia.Product.F2.Common.FolderTrees;
using PrivaVia.Product.F2.Common.GridSettings;
using PrivaVia.Product.F2.Common.ManagementCabinet.DTOs;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.PersonalInbox;
using PrivaVia.Product.F2.Common.PublicDisclosure;
using PrivaVia.Product.F2.Common.SavedSearches;
using PrivaVia.Product.F2.Common.SearchTemplates.DTOs;


namespace PrivaVia.Product.F2.Common.Navigation
{
    /// <summary>
    /// The navigation info for one user.
    /// Contains navigation for saved searches,table views, search templates, organizations, personal/public-inbox, cabinets, meeting-forums, grid-settings.
    /// </summary>
    public class NavigationDTO
    {
        /// <summary>
        /// Contains information of the saved searches and table-views associated
        /// with the current user.
        /// </summary>
        public SavedSearchCollection SavedSearches { get; set; }


        /// <summary>
        /// Top level of the folder tree shown in the navigation.
        /// </summary>
        public List<TreeFolderBaseDTO> Folders { get; set; }


        /// <summary>
        /// A list of the user's personal favorite lists.
        /// </summary>
        public FavoritesListsDTO Favorites { get; set; }


        /// <summary>
        /// Management cabinets available to the user.
        /// </summary>
        public CabinetSelectionDTO ManagementCabinets { get; set; }

        /// <summary>
        /// A list of meeting forums that that the user can see/use. List also include all subforums.
        /// </summary>
        public List<MeetingForum> MeetingForums { get; set; }


        /// <summary>
        /// Personal inboxes the user can see.
        /// </summary>
        public List<PersonalInboxDTO> PersonalInboxes { get; set; }


        /// <summary>
        /// Public disclosure searches shown in the navigation.
        /// </summary>
        public List<FullPublicDisclosureSearchDTO> PublicDisclosures { get; set; }


        /// <summary>
        /// Organizations and party search templates for the organization part of the navigation.
        /// </summary>
        public NavigationOrganizationsDTO Organizations { get; set; }


        /// <summary>
        /// Search templates shown in the navigation.
        /// </summary>
        public SearchTemplatesDTO SearchTemplates { get; set; }


        /// <summary>
        /// Standard grid settings; the client can skip resending them when
        /// LatestGridSettingsLastUpdated shows they are current.
        /// </summary>
        public List<GridSettingsDTO> StandardGridSettings { get; set; }


        /// <summary>
        /// Secretariat lists shown in the navigation.
        /// </summary>
        public SecretariatListsDTO SecretariatLists { get; set; }
    }
}
