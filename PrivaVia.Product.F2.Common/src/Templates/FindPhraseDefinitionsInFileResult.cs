/*
 * Splits phrase names found in a file into those that already exist and those that are new.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Templates
{
  public class FindPhraseDefinitionsInFileResult
  {
    public List<string> ExistingPhrases { get; set; }

    public List<string> NewPhrases { get; set; }

    /// <summary>
    /// Chains to the public constructor with nulls, so both lists start empty rather than null.
    /// </summary>
    private FindPhraseDefinitionsInFileResult() : this(null, null) { }

    public FindPhraseDefinitionsInFileResult(List<string> existingPhrases, List<string> newPhrases)
    {
      ExistingPhrases = existingPhrases ?? new List<string>();
      NewPhrases = newPhrases ?? new List<string>();
    }
  }
}
