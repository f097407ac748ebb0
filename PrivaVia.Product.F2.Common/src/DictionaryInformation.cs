/*
 * Carries a dictionary for one language: a relative path and content bytes, plus a details file
 * with its own path and bytes.
 */
namespace PrivaVia.Product.F2.Common
{
  public class DictionaryInformation
  {
    public string LanguageId { get; set; }

    public string RelPath { get; set; }

    public byte[] Content { get; set; }

    public string DetailsRelPath { get; set; }

    public byte[] DetailsContent { get; set; }
  }
}
