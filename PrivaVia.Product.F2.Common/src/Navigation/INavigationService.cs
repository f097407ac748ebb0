/*
 * Contract that builds navigation data, each call taking one args object; the organization and
 * sub-organization calls return the same NavigationOrganizationsDTO type.
 */
namespace PrivaVia.Product.F2.Common.Navigation {
    public interface INavigationService {
        NavigationDTO GetNavigationDTO(GetNavigationDTOArgs args);
        NavigationOrganizationsDTO GetNavigationOrganizationsDTO(NavigationOrganizationsArgs args);
        NavigationOrganizationsDTO GetNavigationSubOrganizationsDTO(NavigationSubOrganizationsArgs args);
        FolderTrees.TreeCaseDTO GetNavigationCaseDTO(GetNavigationCaseArgs args);
        GetNavigationFolderDTO GetNavigationSubFolders(GetNavigationFolderArgs args);
    }
}
