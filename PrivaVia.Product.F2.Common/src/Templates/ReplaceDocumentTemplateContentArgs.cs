/*
 * Names a template node and supplies its replacement content through an upload id, an MD5 and a
 * file extension.
 */
namespace PrivaVia.Product.F2.Common.Templates
{
  public class ReplaceDocumentTemplateContentArgs
  {
    public long TemplateNodeId { get; set; }
    public string FileExtension { get; set; }
    public byte[] UploadGuid { get; set; }
    public string ContentMD5 { get; set; }
  }
}
