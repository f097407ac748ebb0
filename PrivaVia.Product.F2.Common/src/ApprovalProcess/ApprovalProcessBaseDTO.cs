using System;
using System.Collections.Generic;
using PrivaVia.Utility;
using ProtoBuf;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    /// <summary>
    /// What a running approval process (ApprovalProcessSearchDTO) and a stored version of one
    /// (ApprovalProcessVersionDTO) share: the steps, the dates and the outcome.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public abstract class ApprovalProcessBaseDTO : IApprovalProcess
    {
        /// <summary>
        /// Cache of StatusDetails, filled on its first read.
        /// </summary>
        protected string _statusDetails;

        /// <summary>
        /// Cache of StatusDescription, filled on its first read.
        /// </summary>
        protected string _statusDescription;

        protected static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        [ProtoMember(1)]
        public long ApprovalProcessId { get; set; }

        [ProtoMember(2)]
        public EnumTypeItem ApprovalType { get; set; }

        [ProtoMember(3)]
        public bool Approved { get; set; }

        [ProtoMember(4)]
        public DateTime? Deadline { get; set; }

        [ProtoMember(5)]
        public DateTime? FinishedDate { get; set; }

        [ProtoMember(6)]
        public DateTime? CancelledDate { get; set; }

        [ProtoMember(7)]
        public bool Urgent { get; set; }

        [ProtoMember(8)]
        public bool CreateAnswerAutomatically { get; set; }

        [ProtoMember(9)]
        public DateTime? ListDate { get; set; }

        [ProtoMember(10)]
        public bool IsImmutable { get; set; }

        [ProtoMember(11)]
        public List<ApprovalStepBaseDTO> Steps { get; set; } = new List<ApprovalStepBaseDTO>();

        public bool Cancelled => CancelledDate.HasValue;

        public abstract string StatusDetails { get; }

        public abstract string StatusDescription { get; }

        public override long IApprovalProcessId => ApprovalProcessId;

        public override List<IApprovalStep> ApprovalSteps => new List<IApprovalStep>(Steps);
    }
}
