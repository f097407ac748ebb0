/*
 * Lists the phrase ids to include in an export.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Templates
{
  public class ExportPhrasesArgs
  {
    public List<int> PhraseIds { get; set; }
  }
}
