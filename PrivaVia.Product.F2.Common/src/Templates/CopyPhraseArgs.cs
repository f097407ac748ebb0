/*
 * Holds a phrase id to copy, plus the name, description and group enum ids for the copy.
 */
namespace PrivaVia.Product.F2.Common.Templates
{
  public class CopyPhraseArgs
  {
    public int CopyPhraseId { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int[] GroupEnumIds { get; set; }
  }
}
