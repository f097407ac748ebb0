using System;
using ProtoBuf;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    /// <summary>
    /// An actor on an approval process (approver or responsible), live or as a stored version.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public abstract class ApprovalActorBaseDTO : IApprover
    {
        [ProtoMember(1)]
        public long Id { get; set; }

        [ProtoMember(2)]
        public ApprovalStatus ApprovalStatus { get; set; }

        /// <summary>
        /// Whether the actor may effectuate the approval on the secretariat's behalf.
        /// </summary>
        public abstract bool CanEffectuate { get; }

        public override bool HasApprover()
        {
            return IApproverDocId.HasValue;
        }

        public override bool HasInactiveApprover()
        {
            return false;
        }
    }
}
