/*
 * Case help choice for a suggestion: skip it or execute it.
 */
namespace PrivaVia.Product.F2.Common.CaseHelp
{
    public enum CasehelpActionType
    {
        Skip,
        Execute
    }
}
