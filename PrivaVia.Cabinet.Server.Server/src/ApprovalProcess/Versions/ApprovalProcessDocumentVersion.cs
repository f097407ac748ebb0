/*
 * Maps a row of ApprovalProcessDocumentVersion that records one dossier subnode within a process
 * version. The subnode is either a document or an attached dossier. The constructor takes the node
 * and parent ids from whichever of the two references is set. SetForeignKey links the row to its
 * process version, and ToDto exposes everything except the keys.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.ApprovalProcess.Versions;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess.Versions
{
    [Relation("ApprovalProcessDocumentVersion")]
    public class ApprovalProcessDocumentVersion
    {
        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement=true)]
        public long Id { get; protected set; }

        public long ApprovalProcessVersion_Id { get; protected set; }
        public long? NodeId { get; protected set; }
        public long? Document_Id { get; protected set; }
        public long? Parent_Id { get; protected set; }
        public bool IsAttachedDossier { get; protected set; }

        public ApprovalProcessDocumentVersion()
        {
        }

        public ApprovalProcessDocumentVersion(DossierSubNode subnode)
        {
            // Only document subnodes get a Document_Id. For an attached dossier it stays null.
            Document_Id = subnode.Document != null ? new long?(subnode.Document.DocumentId) : null;
            // The Document is checked first, then AttachedDossier. For example, a subnode with no
            // Document but an AttachedDossier whose NodeId is 15 gets NodeId 15. If both are null,
            // NodeId is null.
            NodeId = subnode.Document != null ? new long?(subnode.Document.NodeId) : subnode.AttachedDossier != null ? new long?(subnode.AttachedDossier.NodeId) : null;
            // Parent_Id follows the same order of precedence as NodeId.
            Parent_Id = subnode.Document != null ? new long?(subnode.Document.parentId) : subnode.AttachedDossier != null ? new long?(subnode.AttachedDossier.parentId) : null;
            // This flag comes from IsDocument, not from which reference was non-null above.
            IsAttachedDossier = !subnode.IsDocument;
        }

        /// <summary>
        /// The constructor leaves ApprovalProcessVersion_Id at 0, so this must be called before the
        /// row is stored.
        /// </summary>
        public void SetForeignKey(long approvalProcessVersion_Id)
        {
            ApprovalProcessVersion_Id = approvalProcessVersion_Id;
        }

        public ApprovalProcessDocumentVersionDTO ToDto()
        {
            return new ApprovalProcessDocumentVersionDTO
                {
                    NodeId = NodeId,
                    Document_Id = Document_Id,
                    Parent_Id = Parent_Id,
                    IsAttachedDossier = IsAttachedDossier,
                };
        }
    }
}
