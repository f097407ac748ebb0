/*
 * Converts a stored month count into a limit on how long ago a dossier was closed. The count is
 * written to a dossier DTO, or as a ClosedDateTo on the dossier search.
 */
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Base;
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Case;
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.DBObject;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CleaningLists.SearchCriteriaDTOs;
using PrivaVia.Utility;
using System;

namespace PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Dossier;

public class CleaningListDossierTimeSinceClosedSearchCriteriaItem(CleaningListSearchCriteriaItem item)
    : CleaningListTimeSpanSearchCriteriaItem(item), ICleaningListSearchCriteriaItem
{
    public override void AddSearchCriteriaItemDTO(CleaningListCaseSearchCriteriaDTO dto)
    {
        if (dto is not CleaningListDossierSearchCriteriaDTO dossierDto) return;
        // Assigned even when null, so a value that did not parse clears any month count set
        // before. Other DTO kinds are skipped.
        dossierDto.DossierMonthsSinceClosed = SearchCriteriaValue;
    }

    public void AddSearchCriteriaToF2DossierSearchArgument(F2DossierSearchArguments searchArguments)
    {
        if (SearchCriteriaValue.HasValue)
        {
            // DateTime.Now keeps the time of day, so a value of 6 gives this moment six months
            // ago, unlike the case version, which starts from midnight.
            searchArguments.ClosedDateTo = new NamedOrRegularDate(DateTime.Now.AddMonths(-SearchCriteriaValue.Value));
            searchArguments.ClosedDateTypeSearch = BaseDocumentTypesSearch.Dossiers;
        }
    }
}
