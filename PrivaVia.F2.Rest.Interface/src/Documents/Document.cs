/*
 * Resource model for a document: its identity, title, modification details, description, file
 * type, content type, size and hypermedia links. Three plain string properties take values from
 * the constants declared beside them: preferred attachment format, output-manager template type
 * and document type. The constructor starts Links as an empty list, so a newly built document can
 * have links added at once.
 */
using PrivaVia.F2.Rest.Interface.EnumerationItems;
using PrivaVia.F2.Rest.Interface.Parties;
using Ramone;
using Ramone.MediaTypes.Atom;
using System;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Documents
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class Document : IContextContainer
    {
        public Document()
        {
            Links = new AtomLinkList();
        }

        public long Id { get; set; }
        public string Title { get; set; }
        public DateTime ModifiedDate { get; set; }
        public PartyItem ModifiedBy { get; set; }
        public string Description { get; set; }
        public string FileType { get; set; }
        public string ContentType { get; set; }
        public long Size { get; set; }


        //  "PDF"
        public const string PreferredAttachmentFormat_Pdf = "PDF";

        // "Original"
        public const string PreferredAttachmentFormat_Original = "Original";

        /// <summary>
        /// Meant to hold PreferredAttachmentFormat_Pdf or PreferredAttachmentFormat_Original. As a
        /// plain string it is written to XML as text, and nothing in this class rejects other
        /// values.
        /// </summary>
        public string PreferredAttachmentFormat { get; set; }

        // "None"
        public const string OutputManagerTemplateType_None = "None";  
        // "MainDocument"                              
        public const string OutputManagerTemplateType_MainDocument = "MainDocument";
        //"Attachment"
        public const string OutputManagerTemplateType_Attachment = "Attachment";

        public string OutputManagerTemplateType { get; set; }

        //"Attachment"
        public const string DocumentType_Attachment = "Attachment";
        // "MatterContent"                               
        public const string DocumentType_MatterContent = "MatterContent";
        //"AttachedMatterContent"
        public const string DocumentType_AttachedMatterContent = "AttachedMatterContent";
        //"MetadataDescription"
        public const string DocumentType_MetadataDescription = "MetadataDescription";
        //"ApprovalProcessDocument"
        public const string DocumentType_ApprovalProcessDocument = "ApprovalProcessDocument";

        // "SecureEmailWrapper"
        public const string DocumentType_SecureEmailWrapper = "SecureEmailWrapper";

        /// <summary>
        /// Meant to match one of the DocumentType_ constants above; the class itself does not check
        /// this.
        /// </summary>
        public string DocumentType { get; set; }

        /// <summary>
        /// The links are written as repeated Link elements directly under the document, with no
        /// wrapping list element.
        /// </summary>
        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
    }
}
