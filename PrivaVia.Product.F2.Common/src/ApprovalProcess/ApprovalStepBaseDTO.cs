/*
 * Abstract base shared by step, step template and step version data; XmlInclude lets XmlSerializer
 * write and read those three subtypes through this base type. The constructor starts Approvers and
 * Recipients as empty lists, and the interface properties hand out fresh lists built from them.
 */
using PrivaVia.Product.F2.Common.ApprovalProcess.Versions;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    [Serializable]
    [ProtoContract]
    [XmlInclude(typeof(ApprovalStepVersionDTO))]
    [XmlInclude(typeof(ApprovalStepDTO))]
    [XmlInclude(typeof(ApprovalStepTemplateDTO))]
    public abstract class ApprovalStepBaseDTO : IApprovalStep
    {
        [ProtoMember(1)]
        public long Id { get; set; }

        [ProtoMember(2)]
        public long DossierNodeId { get; set; }

        [ProtoMember(3)]
        public override int  SequenceNumber { get; set; }
        
        [ProtoMember(4)]
        public DateTime? Deadline { get; set; }

        [ProtoMember(5)]
        public List<ApprovalActorBaseDTO>  Approvers { get; set; } 

        [ProtoMember(6)]
        public override VisibilityProfile VisibilityProfile { get; set; }

        [ProtoMember(7)]
        public List<ApprovalInfoRecipientDTO> Recipients { get; set; } 

        [ProtoMember(8)]
        public bool CaseAccess { get; set; }

        /// <summary>
        /// Starting with empty lists lets callers add approvers and recipients without a null
        /// check.
        /// </summary>
        public ApprovalStepBaseDTO()
        {
            Approvers = new List<ApprovalActorBaseDTO>();
            Recipients = new List<ApprovalInfoRecipientDTO>();
        }

        /// <summary>
        /// Returns StepRecipients from interface
        /// </summary>
        public override List<IApprovalInfoRecipient> StepRecipients { get { return new List<IApprovalInfoRecipient>(Recipients); } }
        /// <summary>
        /// Each call builds a new list over the same elements, so adding to or removing from it
        /// leaves Approvers unchanged, while changes made to an element are shared.
        /// </summary>
        public override List<IApprover> StepApprovers { get { return new List<IApprover>(Approvers); }}
    }
}
