using PrivaVia.Database;
using PrivaVia.F2;
using PrivaVia.F2.SelfService.Interface;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CleaningLists.SearchCriteriaDTOs;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Product.F2.Common.Interfaces;

namespace PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Case
{
    /// <summary>
    /// A cleaning list search criteria item interface
    /// </summary>
    public interface ICleaningListSearchCriteriaItem
    {
        /// <summary>
        /// Adds a search criteria dto to the cleaning list search criteria dto given as parameter
        /// </summary>
        /// <param name="dto">The dto to add a search criteria dto to</param>
        void AddSearchCriteriaItemDTO(CleaningListCaseSearchCriteriaDTO dto);
        /// <summary>
        /// Utility method for adding a search criteria item to a given F2DossierSearchArgument
        /// </summary>
        void AddSearchCriteriaToF2DossierSearchArgument(F2DossierSearchArguments searchArguments);
    }
}
