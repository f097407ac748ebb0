/*
 * Describes a new document template: title, file extension, an upload id with its MD5, a target
 * location, and a merge engine that starts as TemplateMergeEngineType.Default.
 */
namespace PrivaVia.Product.F2.Common.Templates
{
  public class CreateDocumentTemplateArgs
  {
    public string Title { get; set; }
    public string FileExtension { get; set; }
    public byte[] UploadGuid { get; set; }
    public string ContentMD5 { get; set; }
    public TemplateLocation Location { get; set; }
    public TemplateMergeEngineType MergeEngine { get; set; } = TemplateMergeEngineType.Default;
  }
}
