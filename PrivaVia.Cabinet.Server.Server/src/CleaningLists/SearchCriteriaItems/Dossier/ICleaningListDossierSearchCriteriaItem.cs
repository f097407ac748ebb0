/*
 * Contract for one cleaning-list dossier search criterion that is filled from a DTO and then
 * applied to F2 dossier search arguments.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CleaningLists.SearchCriteriaDTOs;

namespace PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Dossier
{
    public interface ICleaningListDossierSearchCriteriaItem
    {
        void AddSearchCriteriaItemDTO(CleaningListDossierSearchCriteriaDTO dto);
        void AddSearchCriteriaToF2DossierSearchArgument(F2DossierSearchArguments searchArguments);
    }
}
