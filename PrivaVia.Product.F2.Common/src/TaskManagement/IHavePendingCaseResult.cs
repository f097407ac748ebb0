/*
 * Result that flags whether its case is pending and carries that case.
 */
using PrivaVia.Product.F2.Common.Dossiers;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public interface IHavePendingCaseResult
    {
        bool CaseIsPending { get; set; }

        F2Case Case { get; set; }
    }
}
