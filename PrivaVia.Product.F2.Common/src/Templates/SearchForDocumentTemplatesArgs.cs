/*
 * Search request holding the search text, plus either a single template node to search in or a
 * flag for all templates.
 */
namespace PrivaVia.Product.F2.Common.Templates
{
  public class SearchForDocumentTemplatesArgs
  {
    public long? TemplateNodeIdToSearchIn { get; set; }
    public bool SearchInAllTemplates { get; set; }
    public string SearchText { get; set; }
  }
}
