/*
 * Pairs a found template document with the path string that leads to it.
 */
namespace PrivaVia.Product.F2.Common.Templates
{
  public class FoundTemplateResult
  {
    public string PathToTemplate { get; set; }
    public Document Document { get; set; }
  }
}
