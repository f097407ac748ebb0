/*
 * Extends a phrase definition with its earlier versions; PreviousVersions starts as an empty,
 * non-null list.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Templates
{
  [Serializable]
  public class PhraseDefinitionWithVersionInfoDTO : PhraseDefinitionDTO
  {
    public List<PhraseVersionDTO> PreviousVersions { get; set; }

    public PhraseDefinitionWithVersionInfoDTO()
    {
      PreviousVersions = new List<PhraseVersionDTO>();
    }
  }
}
