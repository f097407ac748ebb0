using PrivaVia.F2;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Database;
using PrivaVia.F2.SelfService.Interface;
using PrivaVia;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.Interfaces;
namespace PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Base
{
    /// <summary>
    /// A cleaningList search criteria item type enumeration. Describes the types cleaninglist search criteria items can assume
    /// </summary>
    public enum CleaningListSearchCriteriaItemType
    {
        /// <summary>
        /// The search criterion is number of months since the case was closed ("afsluttet")
        /// </summary>
        MonthsSinceClosed = 0,
        /// <summary>
        /// The search criterion is a title
        /// </summary>
        Title = 1,
        /// <summary>
        /// The search criterion is a keyword ID
        /// </summary>
        KeywordId = 2,
        /// <summary>
        /// The search criterion is a journal plan ID
        /// </summary>
        JournalPlanId = 3,
        /// <summary>
        /// The search criterion is a disposal code (5: forever, 3: custom (by case processor))
        /// </summary>
        DisposalCode = 4,
        /// <summary>
        /// The search criterion is the number of months since the dossier was closed ("afsluttet")
        /// </summary>
        DossierMonthsSinceClosed = 5,
        /// <summary>
        /// The search criterion is a dossier keyword ID
        /// </summary>
        DossierKeywordId = 6
    }
}
