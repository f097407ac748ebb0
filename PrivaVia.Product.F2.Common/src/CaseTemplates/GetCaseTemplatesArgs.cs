/*
 * Requests case templates, with a flag to skip the unit check.
 */
namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class GetCaseTemplatesArgs
    {
        public bool SkipUnitCheck { get; set; }
    }
}
