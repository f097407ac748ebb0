/*
 * Arguments for creating a working document from a file: its name, a GUID as bytes, an MD5 string,
 * the host name and the last-modified time.
 */
namespace PrivaVia.Product.F2.Common
{
  using System;

  public class CreateNewWorkingDocArgs
  {
    /// <summary>
    /// Kept only for serializers. Calling it from code gives an obsolete warning and leaves every
    /// property unset.
    /// </summary>
    [Obsolete("For serialization only")]
    public CreateNewWorkingDocArgs() { }

    public CreateNewWorkingDocArgs(
        string fileName,
        byte[] fileGuid,
        string md5,
        string hostName,
        DateTime lastModified)
    {
      this.FileName = fileName;
      this.FileGuid = fileGuid;
      this.Md5 = md5;
      this.HostName = hostName;
      this.LastModified = lastModified;
    }

    public string FileName { get; set; }

    public byte[] FileGuid { get; set; }

    public string Md5 { get; set; }

    public string HostName { get; set; }

    public DateTime LastModified { get; set; }
  }
}
