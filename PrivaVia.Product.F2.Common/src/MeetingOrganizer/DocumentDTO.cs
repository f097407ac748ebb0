/*
 * Describes a single document attached to a meeting, including its extension and whether it
 * belongs to a dossier. It also records links to its original document and newer versions, and
 * when and by whom it was copied.
 */
namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    public class DocumentDTO : AttachmentDTO
    {
        public long DocumentId { get; set; }

        public string Extension { get; set; }
        public bool IsDossierDocument { get; set; }

        /// <summary>
        /// Unlike a dossier, a document stores its own selection flag directly.
        /// </summary>
        public override bool IsSelected { get; set; }
        public bool IsOriginalDocument { get; set; }
        public long? CaseNodeIdIfOriginalDocument { get; set; }
        public bool IsNewerVersionAvailable { get; set; }
        public long OrginalDocumentNodeId { get; set; }
        public long? OrginalDocumentId { get; set; }
        public System.DateTime? CopiedToMeetingDateTime { get; set; }
        public string CopiedToMeetingBy { get; set; }
    }

}
