/*
 * Whether a case help feature only suggests its change or forces it.
 */
namespace PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs.Features
{
    public enum CaseHelpActionType
    {
        Suggest,

        Force
    }
}
