/*
 * Converts a stored month count into a limit on how long ago a case was closed. The DTO gets the
 * count itself, and the dossier search gets a ClosedDateTo computed from it.
 */
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Base;
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.DBObject;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CleaningLists.SearchCriteriaDTOs;
using PrivaVia.Utility;
using System;

namespace PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Case;

public class CleaningListCaseTimeSinceClosedSearchCriteriaItem(CleaningListSearchCriteriaItem item)
    : CleaningListTimeSpanSearchCriteriaItem(item), ICleaningListSearchCriteriaItem
{
    public override void AddSearchCriteriaItemDTO(CleaningListCaseSearchCriteriaDTO dto)
    {
        if(SearchCriteriaValue.HasValue)
        {
            dto.CaseMonthsSinceClosed = SearchCriteriaValue;
        }
    }

    public void AddSearchCriteriaToF2DossierSearchArgument(F2DossierSearchArguments searchArguments)
    {
        // DateTime.Now.Date drops the time of day, so a value of 6 gives midnight six months
        // before today. A negative count gives a future date, and a count outside DateTime's range
        // makes AddMonths throw.
        if(SearchCriteriaValue.HasValue)
        {
            searchArguments.ClosedDateTo = new NamedOrRegularDate(DateTime.Now.Date.AddMonths(-SearchCriteriaValue.Value));
            searchArguments.ClosedDateTypeSearch = BaseDocumentTypesSearch.Cases;
        }
    }
}
