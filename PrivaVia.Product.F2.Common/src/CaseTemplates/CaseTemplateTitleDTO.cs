/*
 * A lightweight pair of template id and title, used for title listings.
 */
namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class CaseTemplateTitleDTO
    {
        public int Id { get; set; } 
        public string Title { get; set; }
    }
}
