/*
 * Holds the exported phrases as one byte array.
 */
namespace PrivaVia.Product.F2.Common.Templates
{
  public class ExportPhrasesResult
  {
    public byte[] Content { get; set; }
  }
}
