/*
 * Requests one case template by its integer id.
 */
namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class GetCaseTemplateArgs
    {
        public int Id { get; set; }
    }
}
