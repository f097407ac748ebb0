/*
 * Raised for a duplicate template title. The constructor stores the title, while CanRepeat stays
 * false until it is set.
 */
namespace PrivaVia.Product.F2.Common.CaseTemplates.ErrorHandling
{
    public class CaseTemplateDuplicateTitleException: CaseTemplatesException
    {
        public string Title { get; set; }
        
        public bool CanRepeat { get; set; }

        public CaseTemplateDuplicateTitleException(string title, string msg): base(msg)
        {
            Title = title;
        }
    }
}
