using PrivaVia.Communication.Common.MetaData;
using PrivaVia.F2;
using PrivaVia.F2.Common.StandardContract.Dossier;
using PrivaVia.Product.F2.Common.ApprovalProcess.Doc.Global;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Product.F2.Common.Doc;
using PrivaVia.Product.F2.Common.Search;
using PrivaVia.Database;
using PrivaVia.F2.SelfService.Interface;
using PrivaVia.Windows.Security;
using PrivaVia;
using PrivaVia.F2.Common.StandardContract;
using PrivaVia.F2.Common.StandardContract.Correspondence;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.Interfaces;
using PrivaVia.Product.F2.Common.Meta;
using PrivaVia.Product.F2.Common.Queries;
using PrivaVia.Product.F2.Utility;
using PrivaVia.Product.F2.Common.STS;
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
