/*
 * A case template item whose value is an optional integer code.
 */
namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class CaseTemplateIntItemDTO : CaseTemplateItemDTO
    {
        public int? Code { get; set; }
    }
}
