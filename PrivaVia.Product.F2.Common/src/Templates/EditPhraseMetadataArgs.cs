/*
 * Carries a phrase id, its PreviousVersionLastUpdated timestamp, a new description and group enum
 * ids; a name is not included.
 */
using System;

namespace PrivaVia.Product.F2.Common.Templates
{
  [Serializable]
  public class EditPhraseMetadataArgs
  {
    public DateTime PreviousVersionLastUpdated { get; set; }
    public int Id { get; set; }
    public string Description { get; set; }
    public int[] GroupEnumIds { get; set; }
  }
}
