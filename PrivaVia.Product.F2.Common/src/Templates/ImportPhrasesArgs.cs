/*
 * Carries the raw bytes of a document to import phrases from; the parameterless constructor leaves
 * them null.
 */
namespace PrivaVia.Product.F2.Common.Templates
{
  public class ImportPhrasesArgs
  {
    public byte[] ImportDocumentContent { get; set; }

    public ImportPhrasesArgs() { }

    public ImportPhrasesArgs(byte[] importDocumentContent)
    {
      ImportDocumentContent = importDocumentContent;
    }
  }
}
