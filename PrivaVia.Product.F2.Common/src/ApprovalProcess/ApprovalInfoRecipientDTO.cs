/*
 * A serializable info recipient of an approval step: the party or a bare name, flags for process
 * progress and seen state, secretariat id, deadline, flag and location, fast-track options and the
 * seen remark and date. RecipientDocId is exposed through the IApprovalInfoRecipient member.
 */
using System;
using PrivaVia.Product.F2.Common.ApprovalProcess.Secretariat;
using ProtoBuf;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    /// <summary>
    /// A party told about an approval step without approving it, with its secretariat state and
    /// whether it has seen the process.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class ApprovalInfoRecipientDTO : IApprovalInfoRecipient
    {
        [ProtoMember(1)]
        public long Id { get; set; }

        [ProtoMember(2)]
        public EsdhParty Recipient { get; set; }

        [ProtoMember(3)]
        public string RecipientName { get; set; }

        /// <summary>
        /// Null when no doc id is known; the interface member below returns this value unchanged.
        /// </summary>
        [ProtoMember(4)]
        public int? RecipientDocId { get; set; }

        [ProtoMember(5)]
        public long RecipientNodePartyId { get; set; }

        [ProtoMember(6)]
        public bool ProcessFinished { get; set; }

        [ProtoMember(7)]
        public bool ProcessStarted { get; set; }

        [ProtoMember(8)]
        public bool Seen { get; set; }

        [ProtoMember(9)]
        public bool CurrentStepIsThisStepOrAfter { get; set; }

        [ProtoMember(10)]
        public bool HasSecretariat { get; set; }

        [ProtoMember(11)]
        public bool HasSyncReport { get; set; }

        [ProtoMember(12)]
        public bool HasUrgentSyncReport { get; set; }

        [ProtoMember(13)]
        public bool CurrentUserCanHandleApprovalsOnBehalfOfApprover { get; set; }

        [ProtoMember(14)]
        public long? SecretariatId { get; set; }

        [ProtoMember(15)]
        public DateTime? SecretariatDeadline { get; set; }

        [ProtoMember(16)]
        public int? SecretariatFlagId { get; set; }

        [ProtoMember(17)]
        public SecretariatLocation CurrentSecretariatLocation { get; set; }

        [ProtoMember(18)]
        public bool FastTrackRelease { get; set; }

        [ProtoMember(19)]
        public bool FastTrackSee { get; set; }

        [ProtoMember(20)]
        public string SeenRemark { get; set; }

        [ProtoMember(21)]
        public DateTime? SeenDate { get; set; }

        /// <summary>
        /// Takes the party's name when a party is attached, otherwise RecipientName; it has no
        /// ProtoMember, so it is not serialized but computed on each read.
        /// </summary>
        public string Name => Recipient == null ? RecipientName : Recipient.Name;

        /// <summary>
        /// Gets tag 22 although it is declared after Name; the tag numbers fix the wire layout, not
        /// the order of declaration, so existing numbers must not be reused or changed.
        /// </summary>
        [ProtoMember(22)]
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// Passes RecipientDocId to the interface as it is, including null.
        /// </summary>
        public override int? IApprovalInfoRecipientDocId => RecipientDocId;
    }
}
