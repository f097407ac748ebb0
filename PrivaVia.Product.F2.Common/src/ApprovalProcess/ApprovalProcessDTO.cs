/*
 * Extends the search-level approval process data with the current user's dossier access, lock and
 * confirmation fields, plus a copy operation and a combined last-update time. Copy clones the
 * object shallowly and rebuilds the step list from per-step copies. RealLastUpdated folds the
 * process, responsible and approver timestamps into the latest one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    [ProtoContract]
    public class ApprovalProcessDTO : ApprovalProcessSearchDTO
    {

        [ProtoMember(1)]
        public bool ConfirmationNeeded { get; set; }

        [ProtoMember(2)]
        public string WarningMessage { get; set; }

        [ProtoMember(3)]
        public string ConfirmationString { get; set; }

        [ProtoMember(4)]
        public bool WriteAccessToDossier { get; set; }

        [ProtoMember(5)]
        public bool DossierRead { get; set; }

        [ProtoMember(6)]
        public int? DossierNodeLockId { get; set; }

        /// <summary>
        /// Derived only from DossierNodeLockId: any non-null id counts as locked.
        /// </summary>
        public bool DossierIsLocked { get { return DossierNodeLockId != null; } }

        [ProtoMember(7)]
        public int MyUnitFlagId { get; set; }

        /// <summary>
        /// ApprovalActionFeed, NewDossierVersionCreated and ToBeReopened carry no ProtoMember, so
        /// protobuf-net leaves them out of this contract.
        /// </summary>
        public List<ApprovalActionFeedEntryDTO> ApprovalActionFeed { get; set; }
        public bool NewDossierVersionCreated { get; set; }

        public bool ToBeReopened { get; set; }

        public ApprovalProcessDTO()
        {
        }

        public ApprovalProcessDTO Copy()
        {
            // MemberwiseClone copies fields shallowly, so Responsible and every list other than
            // Steps stay shared with the original; only Steps is replaced below.
            var copy = (ApprovalProcessDTO)MemberwiseClone();
            copy.Steps = new List<ApprovalStepBaseDTO>();
            // Every item of ApprovalSteps must be an ApprovalStepDTO; each one is duplicated
            // through its own Copy.
            foreach (ApprovalStepDTO step in ApprovalSteps)
            {
                copy.Steps.Add(step.Copy());
            }
            return copy;
        }

        /// <summary>
        /// Latest of the process, responsible and approver LastUpdated values, skipping a null
        /// Responsible, Steps or Approvers; e.g. 10:00, 12:00 and 11:00 give 12:00. Recipients are
        /// not considered here, unlike LastModified.
        /// </summary>
        public DateTime RealLastUpdated
        {
            get
            {
                DateTime date = LastUpdated;
                if (Responsible != null)
                    date = Responsible.LastUpdated > date ? Responsible.LastUpdated : date;
                if (Steps != null)
                {
                    foreach (var step in Steps)
                    {
                        if (step.Approvers != null)
                        {
                            foreach (ApproverDTO approver in step.Approvers.Cast<ApproverDTO>())
                            {
                                date = approver.LastUpdated > date ? approver.LastUpdated : date;
                            }
                        }
                    }
                }
                return date;
            }
        }
    }
}
