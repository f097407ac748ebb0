/*
 * Requests template titles, with a flag to skip the unit check.
 */
namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class GetCaseTemplatesTitlesArgs
    {
        public bool SkipUnitCheck { get; set; }
    }
}
