/*
 * Carries the name, description and group ids for a new phrase whose content is referenced by an
 * uploaded file id.
 */
namespace PrivaVia.Product.F2.Common.Templates
{
  public class CreateNewPhraseFromUploadedFileArgs
  {
    public byte[] UploadFileId { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int[] GroupEnumIds { get; set; }
  }
}
