/*
 * Names one template to export by its id and title.
 */
namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class ExportCaseTemplateArgs
    {
        public int Id { get; set; }
        public string Title { get; set; }
    }
}
