/*
 * Describes one approver's state on top of the actor base. This covers the decision and its date,
 * secretariat routing, fast-track options, return handling and report flags. Proto fields 1 to 18
 * go over the wire. PossibleReturnees has no proto number, so protobuf payloads leave it out.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.ApprovalProcess.Secretariat;
using ProtoBuf;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    [ProtoContract]
    [Serializable]
    public class ApproverDTO : ApprovalActorDTO
    {
        [ProtoMember(1)]
        public DateTime? DecisionDate { get; set; }

        [ProtoMember(2)]
        public ApprovalDecisionEnum? CurrentApprovalDecision { get; set; }

        [ProtoMember(3)]
        public bool CurrentUserCanHandleApprovalsOnBehalfOfApprover { get; set; }

        [ProtoMember(4)]
        public long? SecretariatId { get; set; }

        [ProtoMember(5)]
        public DateTime? SecretariatDeadline { get; set; }

        [ProtoMember(6)]
        public int? SecretariatFlagId { get; set; }

        [ProtoMember(7)]
        public SecretariatLocation CurrentSecretariatLocation { get; set; }

        [ProtoMember(8)]
        public bool FastTrackRelease { get; set; }

        [ProtoMember(9)]
        public bool FastTrackApprove { get; set; }

        [ProtoMember(10)]
        public bool FastTrackReturn { get; set; }

        [ProtoMember(11)]
        public bool ProcessFinished { get; set; }

        [ProtoMember(12)]
        public bool IsAtActiveStep { get; set; }

        [ProtoMember(13)]
        public ReturnProgressEnum? ReturnProgress { get; set; }

        [ProtoMember(14)]
        public long? ReturnToApproverId { get; set; }

        /// <summary>
        /// Has no ProtoMember, so protobuf serialization skips it. The constructor starts it as an
        /// empty list.
        /// </summary>
        public List<ReturnToApproverDTO> PossibleReturnees { get; set; }

        /// <summary>
        /// Numbering continues at 15 after the unnumbered list. Proto numbers must stay unique and
        /// unchanged, or existing payloads will read into the wrong members.
        /// </summary>
        [ProtoMember(15)]
        public bool HasSecretariat { get; set; }

        [ProtoMember(16)]
        public bool HasSyncReport { get; set; }

        [ProtoMember(17)]
        public bool HasUrgentSyncReport { get; set; }

        [ProtoMember(18)]
        public bool FastTrackResume { get; set; }

        public override bool CanEffectuate
        {
            // Only the AfterManager secretariat location allows effectuation. Every other location
            // gives false.
            get { return CurrentSecretariatLocation == SecretariatLocation.AfterManager; }
        }

        public ApproverDTO Copy()
        {
            // This is a shallow copy: value members are duplicated, but PossibleReturnees is the
            // same list object the original uses.
            return (ApproverDTO)MemberwiseClone();
        }

        public ApproverDTO()
        {
            PossibleReturnees = new List<ReturnToApproverDTO>();
        }
    }
}
