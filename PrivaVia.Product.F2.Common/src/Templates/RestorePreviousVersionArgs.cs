/*
 * Picks a phrase version to restore by its version id, and carries the phrase's LastUpdated
 * timestamp alongside.
 */
using System;

namespace PrivaVia.Product.F2.Common.Templates
{
  public class RestorePreviousVersionArgs
  {
    public int PhraseVersionId { get; set; }
    public DateTime PhraseLastUpdated { get; set; }

    public RestorePreviousVersionArgs() {}

    public RestorePreviousVersionArgs(int phraseVersionId, DateTime phraseLastUpdated)
    {
      PhraseVersionId = phraseVersionId;
      PhraseLastUpdated = phraseLastUpdated;
    }
  }
}
