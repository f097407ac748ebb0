using System.Linq;

namespace PrivaVia.CMail
{
    /// <summary>
    /// Interface for all providers
    /// </summary>
    public interface ICMFileProvider
    {
        /// <summary>
        /// Load mail from a file
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="session">A parameter used as a reference to a calling exchange import/export session</param>
        /// <returns></returns>
        ICMMail LoadFromFile(string filePath, ICMSession session = null);


        /// <summary>
        /// Load the mail from a mime file (eml)
        /// </summary>
        /// <param name="data"></param>
        /// <param name="session">A parameter used as a reference to a calling exchange import/export session</param>
        /// <returns></returns>
        ICMMail LoadFromBytes(byte[] data, ICMSession session = null);


        /// <summary>
        /// Get the default extention for this format
        /// </summary>
        string FileExtension { get; }


        /// <summary>
        /// Get default mime type
        /// </summary>
        string MimeType { get; }


        /// <summary>
        /// Make a copy of a mail into this provider
        /// </summary>
        /// <param name="mail"></param>
        /// <returns>A mail, otherwise null is returned</returns>
        ICMMail CopyFrom(ICMMail mail);
    }
} // namespace
