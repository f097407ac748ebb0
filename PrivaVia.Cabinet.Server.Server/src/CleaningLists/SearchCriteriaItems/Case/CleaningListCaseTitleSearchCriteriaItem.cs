/*
 * Copies the stored text, unparsed, as the case title filter. It goes into the DTO's CaseTitle, or
 * into Title of F2DossierSearchArguments with the title search limited to cases.
 */
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Base;
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.DBObject;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CleaningLists.SearchCriteriaDTOs;

namespace PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Case;

public class CleaningListCaseTitleSearchCriteriaItem(CleaningListSearchCriteriaItem item)
    : CleaningListStringSearchCriteriaItem(item), ICleaningListSearchCriteriaItem
{
    public override void AddSearchCriteriaItemDTO(CleaningListCaseSearchCriteriaDTO dto)
    {
        dto.CaseTitle = this.Value;
    }

    /// <summary>
    /// Unlike the id criteria, nothing is checked first, so a null or empty Value is still assigned
    /// and replaces any earlier title.
    /// </summary>
    public void AddSearchCriteriaToF2DossierSearchArgument(F2DossierSearchArguments searchArguments)
    {
        searchArguments.Title = this.Value;
        searchArguments.TitleTypeSearch = TitleTypesSearch.Cases;
    }
}
