/*
 * Carries a new phrase's name, description, content bytes and group enum ids; the class is marked
 * [Serializable].
 */
using System;

namespace PrivaVia.Product.F2.Common.Templates
{
  [Serializable]
  public class CreateNewPhraseArgs
  {
    public string Name { get; set; }
    public string Description { get; set; }
    public byte[] Content { get; set; }
    public int[] GroupEnumIds { get; set; }
  }
}
