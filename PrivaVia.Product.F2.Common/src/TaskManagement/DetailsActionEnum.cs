/*
 * Where details are taken from: nowhere, a CPR lookup, or case info.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public enum DetailsActionEnum
    {
        None,
        GetFromCPR,
        GetFromCaseInfo,
    }
}
