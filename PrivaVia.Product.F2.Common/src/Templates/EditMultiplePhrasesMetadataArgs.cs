/*
 * Bundles several single-phrase metadata edits into one request.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Templates
{
  public class EditMultiplePhrasesMetadataArgs
  {
    public List<EditPhraseMetadataArgs> EditArgs { get; set; }
  }
}
