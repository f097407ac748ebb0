/*
 * A case template item whose value is a title string.
 */
namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class CaseTemplateTitleItemDTO : CaseTemplateItemDTO
    {
        public string Title { get; set; }
    }
}
