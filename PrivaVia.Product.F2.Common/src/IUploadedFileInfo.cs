namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// This interface flags that the implementing dto originates from a uploaded file
    /// It also ensures it has a md5 checksum that will be used for chache purposes
    /// </summary>
    public interface IUploadedFileInfo
    {
        /// <summary>
        /// MD5 is used as the cache key for the uploaded content, so it must change whenever the
        /// bytes change.
        /// </summary>
        byte[] UploadFileId { get; set; }

        string MD5 { get; set; }
    }
}
