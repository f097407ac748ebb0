/*
 * Gathers the data used to render a dossier's metadata preview as a PDF. It holds the title, the
 * parties, the attachments, the approval, requisition, chat and endorsement data, and the dates.
 * ListAttachment describes one attached file, including its PDF status, page count and checkout
 * state. ToTmpFilePath works out where that file goes in a temporary directory by reusing
 * Document's own path logic, so both kinds of object give the same layout.
 */
using PrivaVia.PdfGenerator.Common.Domain;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.Endorsements;
using PrivaVia.Product.F2.Common.Requisitions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Product.F2.Common.Dossiers.Preview
{
    /// <summary>
    /// This objects functions as a proxy granting access to the JSON objects needed when generating the PDF
    /// </summary>
    public class F2DossierMetaDatePreviewDTO
    {
        #region Properties

        public string Title { get; set; }
        public string OriginalMailTitle { get; set; }

        /// <summary>
        /// Date on the letter the dossier originated from (for incomming mail)
        /// </summary>
        public DateTime? LetterDate { get; set; }

        public PrivaVia.Product.F2.Common.Party.ListNodeParty From { get; set; }
        public PrivaVia.Product.F2.Common.Party.ListNodeParty[] ReplyTo { get; set; }
        public PrivaVia.Product.F2.Common.Party.ListNodeParty[] To { get; set; }
        /// <summary>
        /// Each receiver array has a bool set beside it: MoreToRecivers for To, MoreCCRecivers for
        /// CC and MoreBCCRecivers for BCC.
        /// </summary>
        public bool MoreToRecivers { get; set; }
        public PrivaVia.Product.F2.Common.Party.ListNodeParty[] CC { get; set; }
        public bool MoreCCRecivers { get; set; }
        public PrivaVia.Product.F2.Common.Party.ListNodeParty[] BCC { get; set; }
        public bool MoreBCCRecivers { get; set; }
        
        public ListAttachment[] Attachments { get; set; }
        public ApprovalProcessDTO ApprovalProcess { get; set; }
        public List<RequisitionDTO> Requisitions { get; set; }
        public List<F2Chat> Chats { get; set; }
        public EndorsementsDTO Endorsements { get; set; }
        public DateTime? MailSendDate { get; set; }
        public bool HasSendMailNodeInfo { get; set; }
        /// <summary>
        /// Not nullable, unlike LetterDate and MailSendDate, so an unset value is
        /// DateTime.MinValue.
        /// </summary>
        public DateTime DossierLastModified { get; set; }

        #endregion

        public F2DossierMetaDatePreviewDTO()
        {
        }
    }

    public class ListAttachment
    {
        /// <summary>
        /// Id is the attachment's node id. ToTmpFilePath passes it on as the Document NodeId, and
        /// it is separate from the nullable DocumentId.
        /// </summary>
        public long Id { get; set; }
        public long? DocumentId { get; set; }
        public string FileName { get; set; }
        public string FileExtension { get; set; }
        public F2DocumentType DocumentType { get; set; }
        public PdfStatusType PdfStatus { get; set; }
        public int? PdfPages { get; set; }
        public bool CheckedOut { get; set; }
        public string CheckedOutText { get; set; }
        public PrivaVia.DocumentEditors.EditorSpecializationEnum EditorSpecialization { get; set; }

        public ListAttachment()
        {
        }

        /// <summary>
        /// The title parameter is stored in FileName. ToTmpFilePath later passes it on as the
        /// Document Name.
        /// </summary>
        public ListAttachment(long id, long? documentId, string title, string fileExtension, F2DocumentType documentType, PdfStatusType pdfStatus, int? pdfPages, bool checkedOut, string checkedOutText, PrivaVia.DocumentEditors.EditorSpecializationEnum editorSpecialization)
        {
            Id = id;
            DocumentId = documentId;
            FileName = title;
            FileExtension = fileExtension;
            DocumentType = documentType;
            PdfStatus = pdfStatus;
            PdfPages = pdfPages;
            CheckedOut = checkedOut;
            CheckedOutText = checkedOutText;
            EditorSpecialization = editorSpecialization;
        }

        /// <summary>
        /// Builds a temporary Document whose Name is FileName, whose parentId is the given dossier
        /// node and whose NodeId is this Id, and then calls Document.ToTmpFilePath. The path
        /// therefore depends on these three values plus FileExtension.
        /// </summary>
        public string ToTmpFilePath(string tmpDir, long dossierNodeId)
        {
            var doc = new Document()
            {
                Name = FileName,
                parentId = dossierNodeId,
                NodeId = Id
            };

            return Document.ToTmpFilePath(tmpDir, doc, FileExtension);
        }
    }
}
