/*
 * Turns a stored journal plan id into search input. It goes into the DTO's JournalPlanIds, or into
 * AdvancedCaseKeywordIds of F2DossierSearchArguments, and a value that did not parse adds nothing.
 */
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Base;
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.DBObject;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CleaningLists.SearchCriteriaDTOs;

namespace PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Case;

public class CleaningListCaseJournalPlanSearchCriteriaItem(CleaningListSearchCriteriaItem item)
    : CleaningListIntSearchCriteriaItem(item), ICleaningListSearchCriteriaItem
{
    public override void AddSearchCriteriaItemDTO(CleaningListCaseSearchCriteriaDTO dto)
    {
        if (SearchCriteriaValue.HasValue)
        {
            dto.JournalPlanIds.Add(SearchCriteriaValue.Value);
        }
    }

    /// <summary>
    /// Unlike the DTO path, which fills JournalPlanIds, this path puts the id into
    /// AdvancedCaseKeywordIds. Both paths append and keep earlier entries.
    /// </summary>
    public void AddSearchCriteriaToF2DossierSearchArgument(F2DossierSearchArguments searchArguments)
    {
        if (SearchCriteriaValue.HasValue)
        {
            searchArguments.AdvancedCaseKeywordIds.Add(SearchCriteriaValue.Value);
        }
    }
}
