/*
 * Bundles what is needed to save one document version as a file: node id, version, file name, file
 * GUID bytes, MD5 text, host name and last-modified time.
 */
using System;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Argument class for save document in working document folder!
    /// </summary>
    public class SaveDocumentInWorkingDocsArgs
    {
        public long DocumentNodeId { get; set; }
        public short DocumentVersion { get; set; }
        public string FileName { get; set; }
        public Byte[] FileGuid { get; set; }
        public string MD5 { get; set; }
        public string HostName { get; set; }
        public DateTime LastModified { get; set; }

        /// <summary>
        /// Leaves every property at its default. Calling it from code raises an obsolete warning,
        /// while serializers that need a parameterless constructor can still use it.
        /// </summary>
        [Obsolete("For serialization only")]
        public SaveDocumentInWorkingDocsArgs(){ }

        /// <summary>
        /// The fileGuid array is stored by reference, not copied, so later changes to the caller's
        /// array show up here.
        /// </summary>
        public SaveDocumentInWorkingDocsArgs(long documentNodeId, short documentVersion, string fileName, Byte[] fileGuid, string md5, string hostName, DateTime lastModified)
        {
            this.DocumentNodeId = documentNodeId;
            this.DocumentVersion = documentVersion;
            this.FileName = fileName;
            this.FileGuid = fileGuid;
            this.MD5 = md5;
            this.HostName = hostName;
            this.LastModified = lastModified;
        }
    }
}
