/*
 * Result of a folder navigation request: the subfolders plus the favorite lists, with IsEmpty
 * marking the shared empty result.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.FavoritesLists;
using PrivaVia.Product.F2.Common.FolderTrees;


namespace PrivaVia.Product.F2.Common.Navigation
{
    public class GetNavigationFolderDTO
    {
        /// <summary>
        /// Built with empty collections through the public constructor, then IsEmpty is set to
        /// true. Every reader of Empty gets this one instance, while other instances keep IsEmpty
        /// false unless it is set.
        /// </summary>
        public static GetNavigationFolderDTO Empty { get; } = new GetNavigationFolderDTO(new List<TreeFolderBaseDTO>(), new FavoritesListsDTO()) { IsEmpty = true };
        public List<TreeFolderBaseDTO> SubFolders { get; set; }
        public FavoritesListsDTO FavoritesListsDTO { get; set; }

        [System.Obsolete("For serialization purposes only")]
        public GetNavigationFolderDTO()
        {
            
        }

        public GetNavigationFolderDTO(List<TreeFolderBaseDTO> subFolders, FavoritesListsDTO favoritesListsDTO)
        {
            SubFolders = subFolders;
            FavoritesListsDTO = favoritesListsDTO;
        }

        public bool IsEmpty { get; set; }
    }
}
