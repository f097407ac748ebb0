using Ramone.IO;
using System;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Documents
{
    /// <summary>
    /// The arguments for uploading a new document. File holds the content.
    /// </summary>
    public class NewDocumentArgs
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public IFile File { get; set; }

        /// <summary>
        /// Selects a template. The output manager type comes from OutputManagerTemplateType.
        /// </summary>
        public string TemplateKey { get; set; }

        //Preferred format for attachment, if Main Doc is based on an outputmanager template.
        public string PreferredAttachmentFormat { get; set; }

        /// <summary>
        /// None is the last value, so the default is Top when InsertDocumentAt is not set.
        /// </summary>
        public enum DocumentInsertPosition
        {
            Top,
            Bottom,
            None
        }
        //Insert document at current position in case content is a richtext field. (HTML <a name> tag)
        public DocumentInsertPosition InsertDocumentAt { get; set; }

        public string OutputManagerTemplateType { get; set; }

        /// <summary>
        /// Kept for older callers. Set Title instead.
        /// </summary>
        [Obsolete("Use 'Title' instead")]
        public string Filename { get; set; }
    }
}
