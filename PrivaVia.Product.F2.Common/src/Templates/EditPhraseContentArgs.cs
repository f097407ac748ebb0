/*
 * Carries new content bytes for the phrase with Id, with its PreviousVersionLastUpdated timestamp;
 * the class is [Serializable].
 */
using System;

namespace PrivaVia.Product.F2.Common.Templates
{
  [Serializable]
  public class EditPhraseContentArgs
  {
    public DateTime PreviousVersionLastUpdated { get; set; }
    public int Id { get; set; }
    public byte[] Content { get; set; }
  }
}
