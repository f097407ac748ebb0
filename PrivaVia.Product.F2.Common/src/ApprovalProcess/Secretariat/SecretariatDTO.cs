/*
 * Defines the data used to run approval processes through a manager's secretariat: lists of
 * approvals on a manager, sync reports, secretariat actors and the argument objects of secretariat
 * operations. The approval and sync report items implement ICollectionViewItemIdentifier, pairing
 * an identifier with a content comparison. SecretariatActorDTO gives approvers and info recipients
 * one read-only view. Each subclass derives every value from a single wrapped DTO, which is its
 * only serialized member. Most operation arguments identify their target through the same three
 * nullable ids of IHasSecretariatId.
 */
using System;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.Secretariat
{
    /// <summary>
    /// Both lists are created empty with the object, so a reply with no approvals still holds two
    /// empty lists.
    /// </summary>
    public class ApprovalsOnManagerDTO
    {
        /// <summary>
        /// Approvals where I am an approver in the specified manager doc.
        /// </summary>
        public System.Collections.Generic.List<ApprovalProcessOnManagerDTO> ApprovalsWhereManagerIsApprover { get; set; } = new();

        /// <summary>
        /// Approvals where I am an info recipient in the specified manager doc.
        /// </summary>
        public System.Collections.Generic.List<ApprovalProcessOnManagerDTO> ApprovalsWhereManagerIsInfoRecipient { get; set; } = new();
    }

    public class ApprovalProcessOnManagerDTO : ICollectionViewItemIdentifier
    {
        public long ApprovalProcessId { get; set; }
        public long SecretariatId { get; set; }
        public int? SecretariatFlagId { get; set; }
        public int ApprovalStatus { get; set; }
        public string ApprovalStatusDescription { get; set; }
        public string ApprovalStatusDetails { get; set; }
        public DateTime? ApprovalDeadline { get; set; }
        public string DossierTitle { get; set; }
        public long? DossierDocumentNumber { get; set; }
        public DateTime? SecretariatDeadline { get; set; }
        public int SortKey { get; set; }

        public bool AreEqual(ICollectionViewItemIdentifier obj)
        {
            // Compares ids, flag, status, both deadlines, title and sort key, but not the status
            // description, status details or document number, so a change only in those counts as
            // equal; deadlines match only when both are null or have the same ticks.
            return obj is ApprovalProcessOnManagerDTO o &&
                o.ApprovalProcessId == ApprovalProcessId &&
                o.SecretariatId == SecretariatId &&
                o.SecretariatFlagId == SecretariatFlagId &&
                o.ApprovalStatus == ApprovalStatus &&
                o.ApprovalDeadline == ApprovalDeadline &&
                o.DossierTitle == DossierTitle &&
                o.SecretariatDeadline == SecretariatDeadline &&
                o.SortKey == SortKey;
        }

        public int GetIdentifier()
        {
            // The identifier combines only ApprovalProcessId and SecretariatId, so an item keeps
            // its identifier when its status or deadline changes, and AreEqual then reports the
            // change.
            return HashCodeHelper.CalculateHash(
                ApprovalProcessId,
                SecretariatId);
        }
    }

    public class ApprovalSecretariatSyncReportsResult
    {
        public long SecretariatId { get; set; }
        /// <summary>
        /// Starts as an empty list, so a secretariat without reports yields no null.
        /// </summary>
        public System.Collections.Generic.List<ApprovalSecretariatSyncReportDTO> Reports { get; set; } =
            new System.Collections.Generic.List<ApprovalSecretariatSyncReportDTO>();
    }

    /// <summary>
    /// XmlInclude names both actor subclasses for XmlSerializer; ProtoContract marks the type for
    /// protobuf-net.
    /// </summary>
    [System.Serializable]
    [ProtoBuf.ProtoContract]
    [System.Xml.Serialization.XmlInclude(typeof(SecretariatApproverDTO))]
    [System.Xml.Serialization.XmlInclude(typeof(SecretariatInfoRecipientDTO))]
    public abstract class SecretariatActorDTO
    {
        public abstract int? DocId { get; }
        public abstract string Name { get; }
        public abstract bool ProcessFinished { get; }
        public abstract long? SecretariatId { get; }
        public abstract DateTime? SecretariatDeadline { get; }
        public abstract EnumTypeItem SecretariatFlag { get; }
        public abstract SecretariatLocation CurrentSecretariatLocation { get; }
        public abstract bool HasUrgentSyncReport { get; }
        public abstract bool HasSyncReport { get; }

        /// <summary>
        /// Two actors count as the same when both DocId and SecretariatId match, and two nulls
        /// match; other must not be null, since its members are read directly.
        /// </summary>
        public bool IsSame(SecretariatActorDTO other)
        {
            return
                other.DocId == DocId &&
                other.SecretariatId == SecretariatId;
        }
    }

    [System.Serializable]
    [ProtoBuf.ProtoContract]
    public class SecretariatApproverDTO : SecretariatActorDTO
    {
        /// <summary>
        /// Tag 1 marks the wrapped approver as the serialized member; every override below is
        /// computed from it.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public ApproverDTO Approver { get; set; }

        /// <summary>
        /// Each value is read through ?., so with no Approver the actor reports null ids and name,
        /// false flags and SecretariatLocation.None.
        /// </summary>
        public override int? DocId => Approver?.ActorDocId;
        public override string Name => Approver?.Name;
        public override long? SecretariatId => Approver?.SecretariatId;
        public override bool ProcessFinished => Approver?.ProcessFinished ?? false;
        public override DateTime? SecretariatDeadline => Approver?.SecretariatDeadline;
        /// <summary>
        /// Looks the flag up by id through DynamicEnums.Impl, passing true as the second argument;
        /// without an approver or a flag id it is null.
        /// </summary>
        public override EnumTypeItem SecretariatFlag => Approver?.SecretariatFlagId != null ?
            DynamicEnums.Impl.GetApprovalSecretariatFlag(Approver.SecretariatFlagId.Value, true) :
            null;
        public override SecretariatLocation CurrentSecretariatLocation => Approver?.CurrentSecretariatLocation ?? SecretariatLocation.None;
        public override bool HasSyncReport => Approver?.HasSyncReport ?? false;
        public override bool HasUrgentSyncReport => Approver?.HasUrgentSyncReport ?? false;

        /// <summary>
        /// These fast-track settings are outside the base class; approvers expose release, approve,
        /// return and resume, and info recipients lack the last three.
        /// </summary>
        public bool FastTrackRelease => Approver?.FastTrackRelease ?? false;
        public bool FastTrackApprove => Approver?.FastTrackApprove ?? false;
        public bool FastTrackReturn => Approver?.FastTrackReturn ?? false;
        public bool FastTrackResume => Approver?.FastTrackResume ?? false;
    }

    [System.Serializable]
    [ProtoBuf.ProtoContract]
    public class SecretariatInfoRecipientDTO : SecretariatActorDTO
    {
        /// <summary>
        /// Tag 1 marks the wrapped recipient as the serialized member, with DocId taken from its
        /// RecipientDocId rather than an actor doc id.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public ApprovalInfoRecipientDTO InfoRecipient { get; set; }

        public override int? DocId => InfoRecipient?.RecipientDocId;
        public override string Name => InfoRecipient?.Name;
        public override long? SecretariatId => InfoRecipient?.SecretariatId;
        public override bool ProcessFinished => InfoRecipient?.ProcessFinished ?? false;
        public override DateTime? SecretariatDeadline => InfoRecipient?.SecretariatDeadline;
        /// <summary>
        /// Resolved as for approvers: a lookup when the recipient has a flag id, null otherwise.
        /// </summary>
        public override EnumTypeItem SecretariatFlag => InfoRecipient?.SecretariatFlagId != null ?
            DynamicEnums.Impl.GetApprovalSecretariatFlag(InfoRecipient.SecretariatFlagId.Value, true) :
            null;
        public override SecretariatLocation CurrentSecretariatLocation => InfoRecipient?.CurrentSecretariatLocation ?? SecretariatLocation.None;
        public override bool HasSyncReport => InfoRecipient?.HasSyncReport ?? false;
        public override bool HasUrgentSyncReport => InfoRecipient?.HasUrgentSyncReport ?? false;

        /// <summary>
        /// The recipient-only values, along with the release and see fast-tracks, default to false
        /// when InfoRecipient is null.
        /// </summary>
        public bool FastTrackRelease => InfoRecipient?.FastTrackRelease ?? false;
        public bool FastTrackSee => InfoRecipient?.FastTrackSee ?? false;
        public bool CurrentStepIsThisStepOrAfter => InfoRecipient?.CurrentStepIsThisStepOrAfter ?? false;
        public bool ProcessStarted => InfoRecipient?.ProcessStarted ?? false;
    }

    public class ApprovalSecretariatSyncReportDTO : ICollectionViewItemIdentifier
    {
        public long SyncReportId { get; set; }
        public long SecretariatId { get; set; }
        public long DossierNodeId { get; set; }
        public string DossierTitle { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool Handled { get; set; }

        public bool AreEqual(ICollectionViewItemIdentifier obj)
        {
            // Leaves out DossierNodeId, so reports differing only in node compare equal; Handled
            // is included, so marking a report handled counts as a change.
            return obj is ApprovalSecretariatSyncReportDTO other &&
                SyncReportId == other.SyncReportId &&
                SecretariatId == other.SecretariatId &&
                DossierTitle == other.DossierTitle &&
                CreatedDate == other.CreatedDate &&
                Handled == other.Handled;
        }

        public int GetIdentifier()
        {
            // long.GetHashCode XORs the upper and lower 32 bits, so id 42 gives 42 and ids whose
            // halves are swapped collide.
            return SyncReportId.GetHashCode();
        }
    }

    public class SecretariatListsDTO
    {
        public System.Collections.Generic.List<SecretariatList> Lists { get; set; }
    }

    public class SecretariatList
    {
        public SecretariatList()
        {
        }

        /// <summary>
        /// party must not be null; DocId is copied only when the party has one and otherwise stays
        /// 0, so a party without DocId named 'X' gives DocId 0 and Name 'X'.
        /// </summary>
        public SecretariatList(EsdhParty party)
        {
            if (party.DocId.HasValue) DocId = party.DocId.Value;
            Name = party.Name;
        }

        public int DocId { get; set; }
        public string Name { get; set; }
    }

    #region Secretariat operation Args
    /// <summary>
    /// ApprovalProcessId names the process; the three nullable ids follow IHasSecretariatId, and
    /// the caller may leave any of them null.
    /// </summary>
    public class SetSecretariatDeadlineArgs : IHasSecretariatId
    {
        public long ApprovalProcessId { get; set; }

        public long? SecretariatId { get; set; }
        public long? ApproverId { get; set; }
        public long? RecipientId { get; set; }

        public DateTime? Deadline { get; set; }
    }

    public class SetSecretariatFlagArgs : IHasSecretariatId
    {
        public long ApprovalProcessId { get; set; }
        public long? SecretariatId { get; set; }
        public long? ApproverId { get; set; }
        public long? RecipientId { get; set; }

        /// <summary>
        /// Nullable, as SecretariatFlagId is on the actor DTOs.
        /// </summary>
        public int? FlagId { get; set; }
    }

    public class EffectuateForSecretariatActorArgs : IHasSecretariatId
    {
        public long ApprovalProcessId { get; set; }
        public long? SecretariatId { get; set; }
        public long? ApproverId { get; set; }
        public long? RecipientId { get; set; }

        public EffectuateActionOption EffectuateAction { get; set; }

        /// <summary>
        /// The confirmation fields, the sync report handling flag and the parties-without-access
        /// arguments appear identically on SetFastTrackArgs.
        /// </summary>
        public string ConfirmWarningString { get; set; }
        public long? ConfirmSyncReportNodeId { get; set; }
        public bool MarkSyncReportAsHandled { get; set; }
        public PrivaVia.Product.F2.Common.DossierOperations.PartiesWithoutAccessArgs PartiesWithoutAccessArgs { get; set; }
    }

    public class SetFastTrackArgs : IHasSecretariatId
    {
        public long ApprovalProcessId { get; set; }
        public long? SecretariatId { get; set; }
        public long? ApproverId { get; set; }
        public long? RecipientId { get; set; }

        public FastTrackOption FastTrackOption { get; set; }
        /// <summary>
        /// FastTrackOption picks one fast-track setting and FastTrackOptionValue carries the
        /// boolean for it.
        /// </summary>
        public bool FastTrackOptionValue { get; set; }

        public string ConfirmWarningString { get; set; }
        public long? ConfirmSyncReportNodeId { get; set; }
        public bool MarkSyncReportAsHandled { get; set; }
        public PrivaVia.Product.F2.Common.DossierOperations.PartiesWithoutAccessArgs PartiesWithoutAccessArgs { get; set; }
    }

    public class GetApprovalProcessSecretariatArgs : IHasSecretariatId
    {
        public long? SecretariatId { get; set; }
        public long? ApproverId { get; set; }
        public long? RecipientId { get; set; }
    }

    /// <summary>
    /// Adds the manager's doc id and a secretariat location to the base query arguments.
    /// </summary>
    public class GetApprovalProcessesForSecretariatArgs : GetApprovalProcessesForMeArgs
    {
        public int ManagerDocId { get; set; }
        public SecretariatLocation SecretariatLocation { get; set; }
    }

    public class ForceBackFromManagerArgs : IHasSecretariatId
    {
        public long DossierNodeId { get; set; }
        /// <summary>
        /// Carries both the dossier node id and an F2Dossier object alongside the process id.
        /// </summary>
        public F2Dossier Dossier { get; set; }
        public long ApprovalProcessId { get; set; }
        public long? SecretariatId { get; set; }
        public long? ApproverId { get; set; }
        public long? RecipientId { get; set; }
    }

    public class GetSyncReportsArgs
    {
        public long SecretariatId { get; set; }
    }

    /// <summary>
    /// Unlike the IHasSecretariatId arguments, SecretariatId here is not nullable, and there are no
    /// approver or recipient ids.
    /// </summary>
    public class SetSyncReportHandledArgs
    {
        public long ApprovalProcessId { get; set; }
        public long SecretariatId { get; set; }
        public long SyncReportId { get; set; }
    }

    public class GetListOfApprovalsOnManagerArgs
    {
        public int ManagerDocId { get; set; }
    }

    public class ReleaseToManagerArgs : IHasSecretariatId
    {
        public long ApprovalProcessId { get; set; }
        public long? SecretariatId { get; set; }
        public long? ApproverId { get; set; }
        public long? RecipientId { get; set; }

        /// <summary>
        /// Offers the sync report confirmation fields of the effectuate and fast-track arguments,
        /// without the warning string or parties argument.
        /// </summary>
        public long? ConfirmSyncReportNodeId { get; set; }
        public bool MarkSyncReportAsHandled { get; set; }
    }

    public class RetractFromManagerArgs : IHasSecretariatId
    {
        public long ApprovalProcessId { get; set; }
        public long? SecretariatId { get; set; }
        public long? ApproverId { get; set; }
        public long? RecipientId { get; set; }
    }

    #endregion Secretariat operation Args
}
