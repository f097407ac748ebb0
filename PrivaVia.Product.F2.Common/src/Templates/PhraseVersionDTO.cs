/*
 * Identifies a phrase version by Id together with Version, so versions of one phrase stay
 * distinct.
 */
using PrivaVia.Utility;
using System;

namespace PrivaVia.Product.F2.Common.Templates
{
  public class PhraseVersionDTO : PhraseDefinitionBaseData
  {
    public override int GetIdentifier()
    {
      return HashCodeHelper.CalculateHash(Id, Version);
    }

    public override bool AreEqual(ICollectionViewItemIdentifier obj)
    {
      PhraseVersionDTO pv = obj as PhraseVersionDTO;
      // The as-cast makes null and other types compare unequal instead of throwing; a match also
      // needs equal LastUpdated values.
      return pv != null && pv.Id == Id && pv.Version == Version && pv.LastUpdated == LastUpdated;
    }
  }
}
