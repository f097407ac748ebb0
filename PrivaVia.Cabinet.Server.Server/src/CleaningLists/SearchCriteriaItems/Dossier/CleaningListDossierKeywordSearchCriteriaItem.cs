/*
 * Turns a stored dossier keyword id into search input. The DTO path acts only on the dossier
 * subtype of the DTO, and the search path OR-joins keyword ids and limits them to dossiers.
 */
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Base;
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Case;
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.DBObject;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CleaningLists.SearchCriteriaDTOs;

namespace PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Dossier;

public class CleaningListDossierKeywordSearchCriteriaItem(CleaningListSearchCriteriaItem item)
    : CleaningListIntSearchCriteriaItem(item), ICleaningListSearchCriteriaItem
{
    public override void AddSearchCriteriaItemDTO(CleaningListCaseSearchCriteriaDTO dto)
    {
        // A plain case DTO is left untouched, because only CleaningListDossierSearchCriteriaDTO
        // has DossierKeyWordIds.
        if (dto is not CleaningListDossierSearchCriteriaDTO dossierDto) return;
        if (SearchCriteriaValue.HasValue)
        {
            dossierDto.DossierKeyWordIds.Add(SearchCriteriaValue.Value);
        }
    }

    /// <summary>
    /// Shares KeywordIds, the junction operator and KeyWordTypeSearch with the case keyword item,
    /// so the item applied last decides the type.
    /// </summary>
    public void AddSearchCriteriaToF2DossierSearchArgument(F2DossierSearchArguments searchArguments)
    {
        if (SearchCriteriaValue.HasValue)
        {
            searchArguments.KeywordIds.Add(SearchCriteriaValue.Value);
            searchArguments.KeywordsJunctionOperator = SearchArgumentJunctionOperator.OR();
            searchArguments.KeyWordTypeSearch = BaseDocumentTypesSearch.Dossiers;
        }
    }
}
