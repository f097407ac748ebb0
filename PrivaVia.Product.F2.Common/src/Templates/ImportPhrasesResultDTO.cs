/*
 * Reports how many phrases an import brought in, and the names of the new and the updated phrases.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Templates
{
  public class ImportPhrasesResultDTO
  {
    public int NumberOfImportedPhrases { get; set; }

    public List<string> NewPhrases { get; set; }

    public List<string> UpdatedPhrases { get; set; }
  }
}
