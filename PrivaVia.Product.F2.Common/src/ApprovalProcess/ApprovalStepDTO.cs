/*
 * Adds step-position flags, visit state, a status string and subscription settings to the approval
 * step base, and can be sent by protobuf or .NET binary serialization. The two computed position
 * properties have no proto number, so protobuf does not serialize them. Copy returns a clone that
 * has its own approver list, so changing the copy's list leaves the original's list alone.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    [ProtoContract]
    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class ApprovalStepDTO : ApprovalStepBaseDTO
    {
        [ProtoMember(1)]
        public bool CurrentStep { get; set; }

        [ProtoMember(2)]
        public bool AllApproved { get; set; }

        [ProtoMember(3)]
        public bool ThisStepIsAfterCurrentStep { get; set; }

        /// <summary>
        /// True when this step is the current one or comes later. For example, CurrentStep false
        /// and ThisStepIsAfterCurrentStep true gives true.
        /// </summary>
        public bool ThisStepIsCurrentStepOrAfter
        {
            get { return CurrentStep || ThisStepIsAfterCurrentStep; }
        }

        /// <summary>
        /// True whenever this step is not after the current step. CurrentStep only changes the
        /// result when ThisStepIsAfterCurrentStep is true.
        /// </summary>
        public bool CurrentStepIsThisStepOrAfter
        {
            get { return ThisStepIsAfterCurrentStep == false || CurrentStep; }
        }

        [ProtoMember(4)]
        public bool HasVisited { get; set; }

        [ProtoMember(5)]
        public string Status { get; set; }

        [ProtoMember(6)]
        public SubscribedToApprovalProcessActions SubscribedToActions { get; set; }

        public ApprovalStepDTO()
        {
        }

        public ApprovalStepDTO Copy()
        {
            // MemberwiseClone is shallow, so without the next line the copy would share the
            // original's Approvers list object.
            var copy = (ApprovalStepDTO)MemberwiseClone();
            copy.Approvers = new List<ApprovalActorBaseDTO>();
            // Every element must be an ApproverDTO, or this cast throws InvalidCastException.
            // ApproverDTO.Copy is itself shallow, so each copied approver still shares its
            // PossibleReturnees list with the original approver.
            foreach (ApproverDTO approver in Approvers)
            {
                copy.Approvers.Add(approver.Copy());
            }
            return copy;
        }
    }
}
