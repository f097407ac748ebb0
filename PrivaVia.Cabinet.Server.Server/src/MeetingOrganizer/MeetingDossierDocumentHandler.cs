/*
 * Keeps the selected-document rows of meeting dossiers and, on decoupling, copies the original
 * document into a shadow dossier so that the row points at the copy. The decouple, update and copy
 * paths first find the row through GetByDocumentOrginalDocumentNodeId and then share
 * CopyToShadowDossier, which reads the document's info and copies it to the target node. The
 * current user comes from the object container each time it is used. It is passed to the document
 * calls and is recorded as decoupler and last updater.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.MeetingOrganizer
{
    /// <summary>
    /// The documents selected on a meeting dossier, one row each, keyed by the original document's
    /// node id. A row with DecoupledDate holds a copy of the document in the agenda item's shadow
    /// dossier (DocumentNodeId); a row without it only marks the original as selected.
    /// </summary>
    public class MeetingDossierDocumentHandler : NotificationReceiver
    {
        private readonly GenericHandler<MeetingDossierDocument> _handler;
        public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

        public MeetingDossierDocumentHandler()
        {
            string relationName = GenericHandler<MeetingDossierDocument>.GetRelationName(typeof(MeetingDossierDocument));
            // The logging provider is built for this relation with the user who is current when
            // the handler is constructed.
            _handler = new GenericHandler<MeetingDossierDocument>(this, LoggingProviderFactory.Construct(relationName, CurrentUserInfo));
        }

        public void AddMeetingDossierDocuments(List<long> originalDocumentNodeIds, long meetingDossierId)
        {
            foreach (var nodeId in originalDocumentNodeIds)
                AddSelectedDocument(meetingDossierId, nodeId);
        }

        public void AddSelectedDocument(long meetingDossierId, long originalDocumentNodeId)
        {
            // A plain selection stores the original's node id in both DocumentNodeId and
            // OriginalDocumentNodeId. Decoupling later replaces DocumentNodeId with the copy's
            // node id.
            _handler.Create(new MeetingDossierDocument { MeetingDossierId = meetingDossierId, DocumentNodeId = originalDocumentNodeId, OriginalDocumentNodeId = originalDocumentNodeId });
        }

        public void RemoveSelectedDocumentByOriginalNodeId(long meetingDossierId, long originalDocumentNodeId)
        {
            // Only the row is deleted; this method leaves a decoupled copy in the shadow dossier
            // where it is.
            _handler.Delete("MeetingDossier_Id = @param1 AND OriginalDocumentNodeId = @param2", meetingDossierId, originalDocumentNodeId);
        }

        public void DeleteMeetingDossierDocuments(long meetingDossierId)
        {
            _handler.Delete("MeetingDossier_Id = @param1", meetingDossierId);
        }

        public List<MeetingDossierDocument> GetMeetingDossierDocuments(long meetingDossierId)
        {
            return _handler.Read("MeetingDossier_Id = @param1", meetingDossierId);
        }

        public List<long> GetOriginalDocumentNodeIds(long meetingDossierId)
        {
            return GetMeetingDossierDocuments(meetingDossierId).Select(d => d.OriginalDocumentNodeId).ToList();
        }

        public MeetingDossierDocument GetByDocumentOrginalDocumentNodeId(long meetingDossierId, long originalDocumentNodeId)
        {
            // Returns null when the document is not selected on the dossier. If several rows
            // match, the first one is taken.
            return _handler.Read("MeetingDossier_Id = @param1 AND OriginalDocumentNodeId = @param2", meetingDossierId, originalDocumentNodeId).FirstOrDefault();
        }

        /// <summary>
        /// Copies the rows of one meeting dossier to another; a decoupled copy is copied again, into
        /// the destination's shadow dossier.
        /// </summary>
        public void CopyMeetingDossierDocuments(long srcMeetingDossierId, long dstMeetingDossierId, long dstShadowDossierNodeId)
        {
            foreach (var src in GetMeetingDossierDocuments(srcMeetingDossierId))
            {
                var dst = new MeetingDossierDocument
                {
                    MeetingDossierId = dstMeetingDossierId,
                    DocumentNodeId = src.DocumentNodeId,
                    OriginalDocumentNodeId = src.OriginalDocumentNodeId,
                    OriginalDocumentId = src.OriginalDocumentId,
                    DecoupledBy = src.DecoupledBy,
                    DecoupledDate = src.DecoupledDate,
                    DecoupledDocLastUpdatedBy = src.DecoupledDocLastUpdatedBy,
                    DecoupledDocLastUpdated = src.DecoupledDocLastUpdated
                };
                // A row that is not decoupled points at the shared original, so the original's
                // node id is reused. A decoupled row gets its own copy, so the two dossiers never
                // share one shadow document. This copy skips the write access check.
                if (src.DecoupledDate != null)
                    dst.DocumentNodeId = CopyToShadowDossier(src.DocumentNodeId, dstShadowDossierNodeId, true);
                _handler.Create(dst);
            }
        }

        /// <summary>
        /// Copies the selected original document into the agenda item's shadow dossier, so that
        /// later changes to the original do not reach the meeting.
        /// </summary>
        public void DecoupleMeetingDossierDocument(AgendaItem agendaItem, long meetingDossierId, long originalDocumentNodeId, bool skipWriteAccessCheck)
        {
            var row = GetByDocumentOrginalDocumentNodeId(meetingDossierId, originalDocumentNodeId);
            // An unselected document is first selected and then read back, so the update below
            // works on the stored row.
            if (row == null)
            {
                AddSelectedDocument(meetingDossierId, originalDocumentNodeId);
                row = GetByDocumentOrginalDocumentNodeId(meetingDossierId, originalDocumentNodeId);
            }
            // An already decoupled row is left alone. UpdateDecoupledMeetingDossierDocument is the
            // path that replaces its copy.
            if (row.DecoupledDate != null)
                return;

            // The original's info is read only to keep its DocumentId on the row as
            // OriginalDocumentId.
            var original = DocHandler.GetDocumentInfo(originalDocumentNodeId, -1, CurrentUserInfo);
            row.DocumentNodeId = CopyToShadowDossier(originalDocumentNodeId, agendaItem.DossierNodeId, skipWriteAccessCheck);
            row.OriginalDocumentId = original.DocumentId;
            // At decoupling, the decoupler and the last updater are the same user and share one
            // timestamp.
            row.DecoupledBy = row.DecoupledDocLastUpdatedBy = CurrentUserInformation.CurrentUserId;
            row.DecoupledDate = row.DecoupledDocLastUpdated = DateTime.Now;
            _handler.Update(row);
        }

        /// <summary>
        /// Replaces the decoupled copy with a new copy of the original's current version.
        /// </summary>
        public void UpdateDecoupledMeetingDossierDocument(AgendaItem agendaItem, long meetingDossierId, long originalDocumentNodeId)
        {
            var row = GetByDocumentOrginalDocumentNodeId(meetingDossierId, originalDocumentNodeId);
            // Without a row or without a copy, this falls back to decoupling, with the write
            // access check kept.
            if (row == null || row.DecoupledDate == null)
            {
                DecoupleMeetingDossierDocument(agendaItem, meetingDossierId, originalDocumentNodeId, false);
                return;
            }

            var original = DocHandler.GetDocumentInfo(originalDocumentNodeId, -1, CurrentUserInfo);
            var oldCopyNodeId = row.DocumentNodeId;
            row.DocumentNodeId = CopyToShadowDossier(originalDocumentNodeId, agendaItem.DossierNodeId, false);
            row.OriginalDocumentId = original.DocumentId;
            row.DecoupledDocLastUpdatedBy = CurrentUserInformation.CurrentUserId;
            row.DecoupledDocLastUpdated = DateTime.Now;
            // The row is saved with the new copy before the old copy is deleted. If that delete
            // fails, the row still points at an existing document.
            _handler.Update(row);
            DocHandler.DeleteDocument(oldCopyNodeId, CurrentUserInfo);
        }

        private long CopyToShadowDossier(long documentNodeId, long shadowDossierNodeId, bool skipWriteAccessCheck)
        {
            var document = DocHandler.GetDocumentInfo(documentNodeId, -1, CurrentUserInfo);
            // Returns the new copy's node id, which the callers store in DocumentNodeId. The copy
            // is placed at the bottom of the target node.
            return DocHandler.CopyDocumentToNodeInternal(document, shadowDossierNodeId, skipWriteAccessCheck, false, true, CurrentUserInfo, NodeHandler.DocumentInsertPosition.Bottom);
        }
    }
}
