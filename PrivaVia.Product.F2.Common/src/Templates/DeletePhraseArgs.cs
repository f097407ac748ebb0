/*
 * Names a phrase to delete by id, plus the PreviousVersionLastUpdated timestamp supplied by the
 * caller.
 */
using System;

namespace PrivaVia.Product.F2.Common.Templates
{
  public class DeletePhraseArgs
  {
    public int Id { get; set; }
    public DateTime PreviousVersionLastUpdated { get; set; }

    public DeletePhraseArgs()
    { }

    public DeletePhraseArgs(int id, DateTime previousVersionLastUpdated)
    {
      Id = id;
      PreviousVersionLastUpdated = previousVersionLastUpdated;
    }
  }
}
