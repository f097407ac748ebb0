/*
 * Hashes a phrase definition from its Id and the type name; for example, Id 42 hashes the string
 * "42_PhraseDefinitionDTO".
 */
using System;

namespace PrivaVia.Product.F2.Common.Templates
{
  [Serializable]
  public class PhraseDefinitionDTO : PhraseDefinitionBaseData
  {
    public override int GetHashCode()
    {
      return string.Format("{0}_{1}", Id, "PhraseDefinitionDTO").GetHashCode();
    }
  }
}
