/*
 * Identifies the template to copy by its Id and carries a title.
 */
namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class CopyCaseTemplateArgs
    {
        public int Id { get; set; }
        public string Title { get; set; }
    }
}
