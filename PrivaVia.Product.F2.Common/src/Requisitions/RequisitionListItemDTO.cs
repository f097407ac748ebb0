/*
 * Holds one requisition row for list display: the stored fields plus getter-only flags derived
 * from them, mostly by checking whether a nullable date or id is set. Equals compares Id,
 * LastUpdated and DossierLastModified, while GetHashCode and GetIdentifier use only Id, so a
 * refreshed row with new timestamps keeps its identity but no longer counts as equal.
 * RelevantAnswerSent and RelevantApprovalApproved resolve ISharedSettingsService from the
 * container on every read, so their value follows the current RequisitionExecuteOnAnswerDossier
 * setting rather than anything stored in the row.
 */
using System;
using PrivaVia.Product.F2.Common.ExternalMessage;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.Localization;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    /// <summary>
    /// List-row view of a requisition; properties marked Mapping(Field.Ignored) are computed from
    /// stored fields rather than mapped.
    /// </summary>
    public class RequisitionListItemDTO : IRequisition, ICollectionViewItemIdentifier
    {
        public long Id { get; set; }
        public DateTime? DeadLine { get; set; }
        public string Description {get;set;}
        public string Reciver {get;set;}
        public string Executor {get;set;}
        public string RequisitionTypes {get;set;}
        public string DossierTitle {get;set;}
        public long DossierId {get;set;}
        public long DossierNodeId {get;set;}
        public string DossierReceiverNames {get;set;}
        public string DossierSenderName {get;set;}
        public DateTime DossierLastModified {get;set;}
        public DateTime RequisitionCreatedDate { get;set; }
        public string RequisitionCreatedByName {get;set;}
        public DateTime? RequisitionSentDate {get;set;}
        public string RequisitionSentByName {get;set;}
        public long DossierDocumentId {get;set;}
        public string CaseTitle { get; set; }
        public string CaseNumber { get; set; }
        public long? CaseNodeId { get; set; }
        public bool NoCaseAccessRestriction { get; set; }

        
        [Mapping(Field.Ignored)] public bool CaseHasAccessRestriction
        {
            // The stored column holds the negated flag, so a default false here reads as
            // restricted.
            get { return !NoCaseAccessRestriction; }
        }

        public RequisitionStatusTypes Status { get; set; }
        public DateTime? InternalDeadline { get; set; }
        public DateTime LastUpdated { get; set; }

        [Mapping(Field.Ignored)] public bool Created
        {
            // Constant true for every list row, whatever the stored fields hold.
            get { return true; } 
        }

        public int? CreatedByUnitDocId { get; set; }

        public string CreatedByUnitName { get; set; }

        [Mapping(Field.Ignored)] public bool IsExternalRequisition
        {
            // Both conditions are needed; a null ExternalRequisitionId never equals Id, so such a
            // row is not external even when the message type is Requisition.
            get { return ExternalMessageType == ExternalMessageTypes.Requisition && ExternalRequisitionId == Id; }
        }

        public ExternalMessageTypes ExternalMessageType { get; set; }
        public long? ExternalRequisitionId { get; set; }

        [Mapping(Field.Ignored)] public bool HasReceiver
        {
            // Only the receiver doc id counts; a row with just ReceiverUnitDocId set still reports
            // no receiver.
            get { return ReceiverDocId.HasValue; }
        }
        public int? ReceiverDocId { get; set; }
        public int? ReceiverMembershipId { get; set; }
        public int? ReceiverUnitDocId { get; set; }
        public string ReceiverUnitName { get; set; }
        [Mapping(Field.Ignored)] public bool Sent
        {
            get { return RequisitionSentDate.HasValue; }
        }
        public int? SentByUnitDocId { get; set; }
        public bool SendFailed { get; set; }

        [Mapping(Field.Ignored)] public bool HasReturnTo
        {
            get { return ReturnToDocId.HasValue; }
        }
        public int? ReturnToDocId { get; set; }
        public int? ReturnToUnitDocId { get; set; }
        public int? ExecutorDocId { get; set; }
        public bool AnswerCreated { get; set; }
        public bool AnswerSent { get; set; }

        [Mapping(Field.Ignored)] public bool RelevantAnswerSent
        {
            // Reduces to: AnswerSent and (distributed, or external, or the setting is AnswerSent
            // or AnswerSentOrApprovalApproved). Example: a local, non-distributed requisition with
            // the setting ApprovalApproved gives false even after the answer is sent.
            get { return AnswerSent && (!(!IsDistributedRequisition && !IsExternalRequisition && ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>().RequisitionExecuteOnAnswerDossier != ExecuteOnAnswerAction.AnswerSent) || ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>().RequisitionExecuteOnAnswerDossier == ExecuteOnAnswerAction.AnswerSentOrApprovalApproved); }
        }

        public bool IsDistributedRequisition { get; set; }

        [Mapping(Field.Ignored)] public bool RelevantApprovalApproved
        {
            // Distributed and external requisitions always give false here. Example: a local
            // requisition with approval approved and the setting AnswerSent gives false, because
            // only the ApprovalApproved and AnswerSentOrApprovalApproved settings count.
            get { return AnswerApprovalApproved && !IsDistributedRequisition && !IsExternalRequisition && (ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>().RequisitionExecuteOnAnswerDossier == ExecuteOnAnswerAction.ApprovalApproved || ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>().RequisitionExecuteOnAnswerDossier == ExecuteOnAnswerAction.AnswerSentOrApprovalApproved); }
        }
        
        public bool AnswerApprovalApproved { get; set; }

        [Mapping(Field.Ignored)] public bool Retracted
        {
            get { return RetractedDate.HasValue; }
        }
        public DateTime? RetractedDate { get; set; }
        public DateTime? RejectedDate {get; set;}
        public bool? Approved { get; set; }
        public DateTime? EditedAfterSentDate { get; set; }

        [Mapping(Field.Ignored)] public bool Seen
        {
            get { return SeenDate.HasValue; }
        }
        public DateTime? SeenDate { get; set; }
        public int? SeenByUnitDocId { get; set; }

        [Mapping(Field.Ignored)] public bool Executed
        {
            get { return ExecutedDate.HasValue; }
        }
        public DateTime? ExecutedDate { get; set; }
        public int? ExecutedByUnitDocId { get; set; }

        [Mapping(Field.Ignored)] public bool Assessed
        {
            get { return AssessedDate.HasValue; }
        }
        public DateTime? AssessedDate { get; set; }
        public int? AssessedByUnitDocId { get; set; }

        [Mapping(Field.Ignored)] public bool DossierIsLocked
        {
            // Any lock id, whatever its value, marks the dossier as locked.
            get { return NodeLockId.HasValue; }
        }
        public int? NodeLockId { get; set; }

        public bool IsLatestDesign { get; set; }
        public VisibleForTypes VisibleFor { get; set; } 

        public RequisitionListItemDTO()
        {
        }

        /// <summary>
        /// The timestamps take part so that a row reloaded after its requisition or dossier changed
        /// compares as different and can be replaced in a list.
        /// </summary>
        public override bool Equals(object obj)
        {
            RequisitionListItemDTO item = obj as RequisitionListItemDTO;

            if (item != null)
                return item.Id == this.Id && item.LastUpdated == this.LastUpdated
                    && item.DossierLastModified == this.DossierLastModified;

            return false;
        }
        /// <summary>
        /// Delegates to Equals, so any identifier that is not a RequisitionListItemDTO compares as
        /// not equal.
        /// </summary>
        public bool AreEqual(ICollectionViewItemIdentifier obj)
        {
            return Equals(obj);
        }

        /// <summary>
        /// Uses only Id, which stays consistent with Equals because equal rows always share an Id.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// For an Id from 0 to int.MaxValue this equals the Id itself (Id 5 gives 5); larger ids
        /// fold their upper and lower 32 bits together and can collide.
        /// </summary>
        public int GetIdentifier()
        {
            return Id.GetHashCode();
        }
    }
}
