/*
 * Turns a stored disposal code id into search input by adding it to DisposalCodeIds, either in the
 * DTO or in F2DossierSearchArguments. A value that did not parse adds nothing.
 */
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Base;
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.DBObject;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CleaningLists.SearchCriteriaDTOs;

namespace PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Case;

public class CleaningListCaseDisposalCodeSearchCriteriaItem(CleaningListSearchCriteriaItem item)
    : CleaningListIntSearchCriteriaItem(item), ICleaningListSearchCriteriaItem
{
    /// <summary>
    /// Add appends, so calling this once per disposal code item gathers all their ids in one list.
    /// Duplicate ids are not filtered here.
    /// </summary>
    public override void AddSearchCriteriaItemDTO(CleaningListCaseSearchCriteriaDTO dto)
    {
        if (SearchCriteriaValue.HasValue)
        {
            dto.DisposalCodeIds.Add(SearchCriteriaValue.Value);
        }
    }

    public void AddSearchCriteriaToF2DossierSearchArgument(F2DossierSearchArguments searchArguments)
    {
        if (SearchCriteriaValue.HasValue)
        {
            searchArguments.DisposalCodeIds.Add(SearchCriteriaValue.Value);
        }
    }
}
