/*
 * The live actor's own data as protobuf tags 1 to 11, a display name that prefers the attached
 * party, and the doc id and inactivity checks that the base's IApprover members use.
 */
using System;
using ProtoBuf;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    /// <summary>
    /// A live actor of an approval process: the party behind it and its name when no party is
    /// attached.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public abstract class ApprovalActorDTO : ApprovalActorBaseDTO
    {
        [ProtoMember(1)]
        public EsdhParty Actor { get; set; }

        [ProtoMember(2)]
        public string ActorName { get; set; }

        [ProtoMember(3)]
        public int? ActorDocId { get; set; }

        [ProtoMember(4)]
        public DateTime LastUpdated { get; set; }

        [ProtoMember(5)]
        public string Initials { get; set; }

        [ProtoMember(6)]
        public long? ReturnersId { get; set; }

        [ProtoMember(7)]
        public ReturnProgressEnum? ReturnersReturnProgress { get; set; }

        [ProtoMember(8)]
        public string Instruction { get; set; }

        [ProtoMember(9)]
        public string Comment { get; set; }

        [ProtoMember(10)]
        public DateTime? InboxDate { get; set; }

        [ProtoMember(11)]
        public ReturnProgressEnum? LowerFwdReturnProgress { get; set; }

        /// <summary>
        /// Uses the party's name when a party is attached, even if ActorName is also set; otherwise
        /// it uses ActorName.
        /// </summary>
        public string Name => Actor == null ? ActorName : Actor.Name;

        /// <summary>
        /// Feeds the base's HasApprover, which is true only when ActorDocId has a value.
        /// </summary>
        public override int? IApproverDocId => ActorDocId;

        /// <summary>
        /// Always false here; subclasses get false unless they override it.
        /// </summary>
        public override bool CanEffectuate => false;

        public override bool HasInactiveApprover()
        {
            // An actor with no party is never counted as inactive; only an attached party whose
            // PartyActive is false is.
            return Actor != null && !Actor.PartyActive;
        }
    }
}
