/*
 * Abstract root of the search criteria items. It copies the database row's Id, and each subclass
 * must write its value into a case search criteria DTO.
 */
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.DBObject;
using PrivaVia.Product.F2.Common.CleaningLists.SearchCriteriaDTOs;

namespace PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Base;

public abstract class CleaningListSearchCriteriaItemBase
{
    public long Id { get; set; }

    public CleaningListSearchCriteriaItemBase(CleaningListSearchCriteriaItem item) 
    {
        this.Id = item.Id;
    }

    public abstract void AddSearchCriteriaItemDTO(CleaningListCaseSearchCriteriaDTO dto);
}
