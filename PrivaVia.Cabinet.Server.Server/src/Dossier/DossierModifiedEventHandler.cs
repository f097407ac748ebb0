/*
 * Turns events about dossiers, and about the documents, attached dossiers, endorsements,
 * requisitions, receiver registrations, node info, reminders, chats, approval processes and read
 * marks tied to them, into calls to SetLastModified on one shared DossierLastModifiedHandler. Each
 * call passes the event's user info and a dossier node id. Related events go through one private
 * helper per kind, and the helpers differ only in how they find that id. Some take it straight
 * from the event data, while others first check the node type through NodeHandler or a flag and
 * skip the update when the target is not a dossier.
 */
using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess.DomainEvents;
using PrivaVia.Cabinet.Server.Server.AttachedDossiers.DomainEvents;
using PrivaVia.Cabinet.Server.Server.Chat.DomainEvents;
using PrivaVia.Cabinet.Server.Server.Dossier.DomainEvents;
using PrivaVia.Cabinet.Server.Server.Documents.DomainEvents;
using PrivaVia.Cabinet.Server.Server.DossierUnread;
using PrivaVia.Cabinet.Server.Server.Endorsement.DomainEvents;
using PrivaVia.Cabinet.Server.Server.NodeInfo;
using PrivaVia.Cabinet.Server.Server.OldRequisitions;
using PrivaVia.Cabinet.Server.Server.ReceiverRegistration;
using PrivaVia.Cabinet.Server.Server.Reminder;
using PrivaVia.Cabinet.Server.Server.Requisition.DomainEvents;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Reminder;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Dossier
{
    /// <summary>
    /// To track a further event kind, add both the interface here and a matching Handle overload
    /// below.
    /// </summary>
    public class DossierModifiedEventHandler :
        IDomainEventHandler<DossierUpdatedDomainEvent>,
        IDomainEventHandler<DossierModifiedDomainEvent>,
        IDomainEventHandler<DocumentDeletedDomainEvent>,
        IDomainEventHandler<DocumentUpdatedDomainEvent>,
        IDomainEventHandler<DocumentCreatedDomainEvent>,
        IDomainEventHandler<AttachedDossierDeletedDomainEvent>,
        IDomainEventHandler<AttachedDossierCreatedDomainEvent>,
        IDomainEventHandler<EndorsementCreatedDomainEvent>,
        IDomainEventHandler<EndorsementUpdatedDomainEvent>,
        IDomainEventHandler<OldRequisitionUpdatedDomainEvent>,
        IDomainEventHandler<RequisitionCreatedDomainEvent>,
        IDomainEventHandler<RequisitionUpdatedDomainEvent>,
        IDomainEventHandler<RequisitionDeletedDomainEvent>,
        IDomainEventHandler<ReceiverRegistrationUpdatedDomainEvent>,
        IDomainEventHandler<NodeInfoCreatedDomainEvent>,
        IDomainEventHandler<NodeInfoDeletedDomainEvent>,
        IDomainEventHandler<ReminderCreatedDomainEvent>,
        IDomainEventHandler<ReminderUpdatedDomainEvent>,
        IDomainEventHandler<ReminderDeletedDomainEvent>,
        IDomainEventHandler<ChatUpdatedDomainEvent>,
        IDomainEventHandler<ChatEntryAddedDomainEvent>,
        IDomainEventHandler<ChatDeletedDomainEvent>,
        IDomainEventHandler<ApprovalProcessCreatedDomainEvent>,
        IDomainEventHandler<ApprovalProcessUpdatedDomainEvent>,
        IDomainEventHandler<ApprovalProcessActionDomainEvent>,
        IDomainEventHandler<DossierMarkedAsUnreadDomainEvent>,
        IDomainEventHandler<DossierMarkedAsReadDomainEvent>
    {
        // Created once per handler object and shared by every Handle method, so all updates go
        // through the same instance.
        private readonly DossierLastModifiedHandler LastModifiedHandler =
            new DossierLastModifiedHandler();

        // Prefers the node id of the loaded Dossier object. When Dossier is null it falls back to
        // DossierNodeId, and reading .Value throws if that is null too.
        public void Handle(DossierUpdatedDomainEvent e) =>
            LastModifiedHandler.SetLastModified(e.UserInfo,
                e.Dossier?.NodeId ?? e.DossierNodeId.Value);

        public void Handle(DocumentDeletedDomainEvent e) => HandleDocumentEvent(e);

        public void Handle(DocumentUpdatedDomainEvent e) => HandleDocumentEvent(e);

        public void Handle(DocumentCreatedDomainEvent e) => HandleDocumentEvent(e);

        // A document can sit directly in a dossier or inside an attached dossier. For a dossier
        // parent the parent id is used, and for an attached-dossier parent the code goes one level
        // further up through ReadNodeParentId. Any other parent type leaves nodeId null, so
        // nothing is recorded. Example: a document under node 42 of type AttachedDossier, whose
        // parent is 17, ends in SetLastModified(user, 17).
        private void HandleDocumentEvent(F2ObjectDomainEventBase<Product.F2.Common.Document> e)
        {
            long? nodeId = null;
            var parentType = NodeHandler.ReadNodeType(e.Data.parentId);
            if (parentType == NodeTypes.EsdhDossier)
                nodeId = e.Data.parentId;
            else if (parentType == NodeTypes.AttachedDossier)
                nodeId = NodeHandler.ReadNodeParentId(e.Data.parentId);

            if (nodeId.HasValue)
                LastModifiedHandler.SetLastModified(e.UserInfo, nodeId.Value);
        }

        public void Handle(AttachedDossierDeletedDomainEvent e) => HandleAttachedDossierEvent(e);

        public void Handle(AttachedDossierCreatedDomainEvent e) => HandleAttachedDossierEvent(e);

        // The attached dossier's parentId is passed on without a node-type check.
        private void HandleAttachedDossierEvent(F2ObjectDomainEventBase<AttachedDossier> e)
        {
            LastModifiedHandler.SetLastModified(e.UserInfo, e.Data.parentId);
        }

        public void Handle(EndorsementCreatedDomainEvent e) => HandleEndorsementEvent(e);

        public void Handle(EndorsementUpdatedDomainEvent e) => HandleEndorsementEvent(e);

        // Unlike the other helpers this one is public. Endorsements whose node is not an
        // EsdhDossier leave no last-modified mark.
        public void HandleEndorsementEvent(F2ObjectDomainEventBase<Endorsement.Endorsement> e)
        {
            if (NodeHandler.ReadNodeType(e.Data.NodeId) == NodeTypes.EsdhDossier)
                LastModifiedHandler.SetLastModified(e.UserInfo, e.Data.NodeId);
        }

        // NodeId is used as is, with no type check.
        public void Handle(OldRequisitionUpdatedDomainEvent e)
        {
            LastModifiedHandler.SetLastModified(e.UserInfo, e.Data.NodeId);
        }

        public void Handle(RequisitionCreatedDomainEvent e) => HandleRequisitionEvent(e);

        public void Handle(RequisitionUpdatedDomainEvent e) => HandleRequisitionEvent(e);

        public void Handle(RequisitionDeletedDomainEvent e) => HandleRequisitionEvent(e);

        // The create, update and delete events all record against the requisition's NodeId
        // unchecked.
        private void HandleRequisitionEvent(F2ObjectDomainEventBase<Requisition.Requisition> e)
        {
            LastModifiedHandler.SetLastModified(e.UserInfo, e.Data.NodeId);
        }

        // The event already carries the dossier id, so no lookup is needed.
        public void Handle(DossierModifiedDomainEvent e)
        {
            LastModifiedHandler.SetLastModified(e.UserInfo, e.DossierNodeId);
        }

        // A registration with no NodeId is ignored.
        public void Handle(ReceiverRegistrationUpdatedDomainEvent e)
        {
            if (e.Data.NodeId.HasValue)
                LastModifiedHandler.SetLastModified(e.UserInfo, e.Data.NodeId.Value);
        }

        public void Handle(NodeInfoCreatedDomainEvent e)
        {
            HandleNodeInfoEvent(e.UserInfo, e.Data.NodeId);
        }

        // For a deletion the event data is the node id itself rather than a node-info object.
        public void Handle(NodeInfoDeletedDomainEvent e)
        {
            HandleNodeInfoEvent(e.UserInfo, e.Data);
        }

        // The type lookup keeps node info on non-dossier nodes from touching any last-modified
        // value.
        private void HandleNodeInfoEvent(EsdhUserInfo esdhUserInfo, long nodeId)
        {
            if (NodeHandler.ReadNodeType(nodeId) == NodeTypes.EsdhDossier)
                LastModifiedHandler.SetLastModified(esdhUserInfo, nodeId);
        }
        
        public void Handle(ReminderCreatedDomainEvent e) => HandleReminderEvent(e);

        public void Handle(ReminderUpdatedDomainEvent e) => HandleReminderEvent(e);

        public void Handle(ReminderDeletedDomainEvent e) => HandleReminderEvent(e);

        // Reminders name their dossier directly through DossierId.
        private void HandleReminderEvent(F2ObjectDomainEventBase<F2Reminder> e)
        {
            LastModifiedHandler.SetLastModified(e.UserInfo, e.Data.DossierId);
        }
        
        public void Handle(ChatUpdatedDomainEvent e) => HandleChatEvent(e.UserInfo, e.Data);

        public void Handle(ChatEntryAddedDomainEvent e) => HandleChatEvent(e.UserInfo, e.Data);

        public void Handle(ChatDeletedDomainEvent e) => HandleChatEvent(e.UserInfo, e.Data);

        // Relies on the chat's own ParentIsDossier flag instead of a NodeHandler lookup.
        private void HandleChatEvent(EsdhUserInfo userInfo, F2Chat chat)
        {
            if (chat.ParentIsDossier)
                LastModifiedHandler.SetLastModified(userInfo, chat.ParentNodeId);
        }

        public void Handle(ApprovalProcessCreatedDomainEvent e)
        {
            HandleApprovalProcessEvent(e);
        }

        public void Handle(ApprovalProcessUpdatedDomainEvent e)
        {
            HandleApprovalProcessEvent(e);
        }
        
        public void Handle(ApprovalProcessActionDomainEvent e)
        {
            HandleApprovalProcessEvent(e);
        }

        // Here the event data is a long, which is passed on as the dossier node id.
        private void HandleApprovalProcessEvent(F2ObjectDomainEventBase<long> e)
        {
            LastModifiedHandler.SetLastModified(e.UserInfo, e.Data);
        }

        public void Handle(DossierMarkedAsUnreadDomainEvent e)
        {
            HandleDossierUnreadEvent(e);
        }
        
        public void Handle(DossierMarkedAsReadDomainEvent e)
        {
            HandleDossierUnreadEvent(e);
        }

        // Marking a dossier read or unread is also recorded as a modification, using the long data
        // as the node id.
        private void HandleDossierUnreadEvent(F2ObjectDomainEventBase<long> e)
        {
            LastModifiedHandler.SetLastModified(e.UserInfo, e.Data);
        }
    }
}
