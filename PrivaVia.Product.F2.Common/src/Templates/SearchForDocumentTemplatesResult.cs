/*
 * Returns the templates a search matched, as a list of path and document pairs.
 */
using System.Collections.Generic;
namespace PrivaVia.Product.F2.Common.Templates
{
  public class SearchForDocumentTemplatesResult
  {
    public List<FoundTemplateResult> FoundTemplates { get; set; }
  }
}
