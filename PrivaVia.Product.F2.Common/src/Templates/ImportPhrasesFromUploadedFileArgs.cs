/*
 * Identifies an uploaded import file by id and MD5 through IUploadedFileInfo.
 */
namespace PrivaVia.Product.F2.Common.Templates
{
  public class ImportPhrasesFromUploadedFileArgs : IUploadedFileInfo
  {
    public byte[] UploadFileId { get; set; }
    public string MD5 { get; set; }

    public ImportPhrasesFromUploadedFileArgs()
    { }

    public ImportPhrasesFromUploadedFileArgs(byte[] uploadId, string md5)
    {
      UploadFileId = uploadId;
      MD5 = md5;
    }
  }
}
