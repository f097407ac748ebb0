using System;

namespace PrivaVia.CMail
{
    /// <summary>
    /// Interface to an attachment in a mail
    /// </summary>
    public interface ICMAttachment : IDisposable
    {
        /// <summary>
        /// Get parent mail
        /// </summary>
        ICMMail Mail { get; }


        /// <summary>
        /// Get the filename for the attachment
        /// </summary>
        string FileName { get; }


        /// <summary>
        /// Get the disiplay name for the attachment
        /// </summary>
        string DisplayName { get; }


        /// <summary>
        /// The attachment is inline
        /// </summary>
        bool IsInline { get; set; }


        /// <summary>
        /// Save as a file
        /// </summary>
        /// <param name="filePath"></param>
        void SaveAsFile(string filePath);


        /// <summary>
        /// Get the content id (content-id)
        /// </summary>
        string ContentId { get; }


        /// <summary>
        /// Get/set the content type
        /// </summary>
        string ContentType { get; set; }
    }
} // namespace
