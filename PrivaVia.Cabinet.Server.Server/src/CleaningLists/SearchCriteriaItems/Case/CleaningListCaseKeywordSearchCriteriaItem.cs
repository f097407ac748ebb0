/*
 * Turns a stored case keyword id into search input. For the dossier search it also sets OR joining
 * and limits keyword matching to cases.
 */
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Base;
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.DBObject;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CleaningLists.SearchCriteriaDTOs;

namespace PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Case;

public class CleaningListCaseKeywordSearchCriteriaItem(CleaningListSearchCriteriaItem item)
    : CleaningListIntSearchCriteriaItem(item), ICleaningListSearchCriteriaItem
{
    public override void AddSearchCriteriaItemDTO(CleaningListCaseSearchCriteriaDTO dto)
    {
        if (SearchCriteriaValue.HasValue)
        {
            dto.CaseKeyWordIds.Add(SearchCriteriaValue.Value);
        }
    }

    /// <summary>
    /// Each call appends an id and sets the same operator and type, so several case keyword items
    /// give one OR-joined id list. A dossier keyword item applied later to the same arguments sets
    /// the type to Dossiers instead.
    /// </summary>
    public void AddSearchCriteriaToF2DossierSearchArgument(F2DossierSearchArguments searchArguments)
    {
        if (SearchCriteriaValue.HasValue)
        {
            searchArguments.KeywordIds.Add(SearchCriteriaValue.Value);
            searchArguments.KeywordsJunctionOperator = SearchArgumentJunctionOperator.OR();
            searchArguments.KeyWordTypeSearch = BaseDocumentTypesSearch.Cases;
        }
    }
}
