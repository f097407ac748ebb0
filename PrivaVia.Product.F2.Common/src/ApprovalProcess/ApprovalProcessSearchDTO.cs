/*
 * Holds the searchable summary of one approval process and derives readable status texts from its
 * steps and approver decisions. StatusDetails and StatusDescription both find the current step
 * with GetCurrentStep, then test its approvers for Revising, ApprovalSuspended, PendingReview and
 * None in that order, and the first status with any approver picks the text. StatusDetails also
 * names approvers, reports a step where the process was returned, and reflects secretariat
 * routing. Each text is cached once it is non-null, so later changes to the steps do not alter it.
 * Deadline proximity, the latest modification time and the secretariat lookup by manager are
 * derived here as well.
 */
using PrivaVia.Product.F2.Common.ApprovalProcess.Notifications;
using PrivaVia.Product.F2.Common.ApprovalProcess.Secretariat;
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using PrivaVia.Castle;
using ProtoBuf;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    [Serializable]
    [ProtoContract]
    public class ApprovalProcessSearchDTO : ApprovalProcessBaseDTO
    {
        [ProtoMember(1)]
        public override long DossierNodeId { get; set; }

        /// <summary>
        /// Detailed status text. A null Steps gives null; a cancelled process reports the humanized
        /// CancelledDate and an unstarted one a fixed text. Otherwise the text depends on whether a
        /// current step exists and, if so, on its approvers' statuses.
        /// </summary>
        public override string StatusDetails
        {
            get
            {
                //Request is already made
                if (_statusDetails != null)
                    return _statusDetails;

                if (Steps == null)
                    return null;
                int howmanySteps = Steps.Count;
                ApprovalStepDTO step = GetCurrentStep();
                string status = null;
                if (Cancelled)
                    status = _("Cancelled at {0}", ObjectContainer.PrivaViaInstance.Resolve<ICommonDateTimeHumanizer>().ToDefaultDateAndTime(CancelledDate, false));
                else if (!StartDate.HasValue)
                    status = _("Approval process has not yet been started");
                else
                {
                    // previousStep stays 0 unless a step with a pending-review or conditionally
                    // approved approver is found; 0 is then read below as a retraction rather than
                    // a return.
                    int previousStep = 0;
                    List<string> approverNames = new List<string>();
                    string approvers = "";
                    if (Steps != null && Steps.Any())
                    {
                        bool found = false;
                        // Steps are scanned in list order and the first one with a matching
                        // approver wins: its SequenceNumber and the ActorNames of its matching
                        // approvers form the return information, e.g. step 1 with B pending review
                        // gives previousStep 1 and approvers "B".
                        foreach (ApprovalStepDTO s in Steps)
                        {
                            if (s.Approvers != null && s.Approvers.Any())
                            {
                                foreach (ApproverDTO approver in s.Approvers)
                                {

                                    if (approver.ApprovalStatus == ApprovalStatus.PendingReview || approver.ApprovalStatus == ApprovalStatus.ConditionallyApproved)
                                    {
                                        previousStep = s.SequenceNumber;
                                        approverNames.Add(approver.ActorName);
                                        found = true;
                                    }
                                }
                                // found is only tested after a step that has approvers, and the
                                // loop stops right after the first match, so approverNames never
                                // mixes names from two steps.
                                if (found)
                                {
                                    approvers = StringUtility.Utility.SmartJoin("", "", ", ", approverNames.ToArray());
                                    break;
                                }
                            }
                        }
                    }
                    // Without a current step, an unfinished process is after a retraction or a
                    // return, and a finished one reports whether it was Approved.
                    if (step == null)
                    {
                        if (!FinishedDate.HasValue)
                        {
                            if (previousStep == 0)
                                status = _("After retraction");
                            else
                                status = _("After return at step {0} by the following approvers: {1}", previousStep, approvers);
                        }
                        else
                            status = _("Approval process has finished - result: {0}", (Approved ? _("Approved") : _("Not Approved")));
                    }
                    else
                    {
                        // A current step with null Approvers returns null before the caching
                        // below, so the next call computes again.
                        if (step.Approvers == null)
                            return null;
                        // Revising outranks suspension, pending review and undecided. E.g. step 2
                        // of 3 with A revising, after B's pending review at step 1, takes the
                        // return text, filling {0} with A, {1} and {2} with 2 and 3, {3} with 1
                        // and {4} with B.
                        string[] revisingNames = GetApproverDisplayTitleOfStatus(step, ApprovalStatus.Revising);
                        if (revisingNames != null && revisingNames.Count() > 0)
                        {
                            if (previousStep == 0)
                                status = _("Under revision after retraction at approval step {1} of {2} by: {0}", StringUtility.Utility.SmartJoin("", "", ", ", revisingNames), step.SequenceNumber, howmanySteps);

                            else
                                status = _("Returned from step {3} by the following approvers: {4}. Now under revision at approval step {1} of {2} by: {0}", StringUtility.Utility.SmartJoin("", "", ", ", revisingNames), step.SequenceNumber, howmanySteps, previousStep, approvers);
                        }
                        else
                        {
                            string[] allReviewingNames = GetApproverDisplayTitleOfStatus(step, ApprovalStatus.ApprovalSuspended);
                            if (allReviewingNames != null && allReviewingNames.Count() > 0)
                            {
                                if (previousStep == 0)
                                    status = _("Suspended after retraction. Now for reapproval at approval step {1} of {2} awaiting the following approvers: {0}", StringUtility.Utility.SmartJoin("", "", ", ", allReviewingNames), step.SequenceNumber, howmanySteps);
                                else
                                    status = _("Suspended after return at step {3} by the following approvers: {4}. Now for reapproval at approval step {1} of {2} awaiting the following approvers: {0}", StringUtility.Utility.SmartJoin("", "", ", ", allReviewingNames), step.SequenceNumber, howmanySteps, previousStep, approvers);
                            }
                            else
                            {
                                allReviewingNames = GetApproverDisplayTitleOfStatus(step, ApprovalStatus.PendingReview);
                                if (allReviewingNames != null && allReviewingNames.Count() > 0)
                                {
                                    if (previousStep == 0)
                                        status = _("After retraction waiting to be resumed at approval step {1} of {2} by: {0}", StringUtility.Utility.SmartJoin("", "", ", ", allReviewingNames), step.SequenceNumber, howmanySteps);
                                    else
                                        status = _("Returned from step {3} by the following approvers: {4}. Now waiting to be resumed at approval step {1} of {2} by: {0}", StringUtility.Utility.SmartJoin("", "", ", ", allReviewingNames), step.SequenceNumber, howmanySteps, previousStep, approvers);
                                }
                                else
                                {
                                    // Only when no approver is revising, suspended or pending
                                    // review do undecided approvers decide the text; if none is
                                    // undecided either, status stays null.
                                    string[] allNoDecisionNames = GetApproverDisplayTitleOfStatus(step, ApprovalStatus.None);
                                    if (allNoDecisionNames != null && allNoDecisionNames.Count() > 0)
                                        status = GetAwaitApproversStatus(allNoDecisionNames, step);
                                }
                            }
                        }
                    }
                }
                // Caches the result; a null status is not kept and is computed again on each call.
                _statusDetails = status;
                return status;
            }
        }

        /// <summary>
        /// Text for a step whose approvers are still undecided. The step's approvers are reduced to
        /// their highest CurrentSecretariatLocation by enum value; the caller only gets here with a
        /// non-empty undecided list, so Approvers is not empty when Max runs.
        /// </summary>
        private string GetAwaitApproversStatus(string[] noDecisionApproverNames, ApprovalStepDTO currentStep)
        {
            var maxSecretariatLocation = currentStep.Approvers.Max(a => (a as ApproverDTO).CurrentSecretariatLocation);
            string approversString = null;
            // At None no secretariat routing applies, so the default text falls back to
            // all undecided approvers instead.
            if (maxSecretariatLocation != SecretariatLocation.None)
            {
                // All approvers at that location are named, whatever their decision, using the
                // Actor's DisplayTitle when Actor is set and ActorName otherwise.
                var approversName = currentStep.Approvers.Where(a => (a as ApproverDTO).CurrentSecretariatLocation == maxSecretariatLocation);
                var activeApproversOnSihphonedManager = approversName.Cast<ApprovalActorDTO>()
                    .Select(a => a.Actor == null ? a.ActorName : a.Actor.DisplayTitle).ToArray();
                approversString = StringUtility.Utility.SmartJoin("", "", ", ", activeApproversOnSihphonedManager);
            }
            
            switch (maxSecretariatLocation)
            {
                case SecretariatLocation.BeforeManager:
                    return _("Awaiting preprocessing by secratariat for approvers: {0}", approversString);
                case SecretariatLocation.OnManager:
                    return _("Awaiting the following approvers on F2 Manager: {0}", approversString);
                case SecretariatLocation.AfterManager:
                    return _("Awaiting postprocessing by secratariat for approvers: {0}", approversString);
                // None, or any location without its own case, lists only the undecided names
                // passed in.
                default:
                    return _("Awaiting the following approvers: {0}", StringUtility.Utility.SmartJoin("", "", ", ", noDecisionApproverNames));
            }
        }

        /// <summary>
        /// Short status text without names: the same order of cases as StatusDetails, but with no
        /// scan for an earlier return, and approver lists come from Name through
        /// GetApproverNameOfStatus.
        /// </summary>
        public override string StatusDescription
        {
            get
            {
                //Request is already made
                if (_statusDescription != null)
                    return _statusDescription;

                if (Steps == null)
                    return null;
                int howmanySteps = Steps.Count;
                ApprovalStepDTO step = GetCurrentStep();
                string status = null;
                if (Cancelled)
                    status = _("Approval process has been cancelled");
                else if (!StartDate.HasValue)
                    status = _("Under construction");
                else
                {
                    // The else below pairs with this if, so a missing current step means either
                    // under revision by the responsible or finished.
                    if (step == null)
                        if (!FinishedDate.HasValue)
                            status = _("Under revision by the responsible for the matter");
                        else
                            status = _("Finished - result: {0}", (Approved ? _("Approved") : _("Not Approved")));
                    else
                    {
                        if (step.Approvers == null)
                            return null;
                        string[] revisingNames = GetApproverNameOfStatus(step, ApprovalStatus.Revising);
                        if (revisingNames != null && revisingNames.Count() > 0)
                            status = _("Under revision at approval step {0} of {1}", step.SequenceNumber, howmanySteps);

                        else
                        {
                            string[] allReviewingNames = GetApproverNameOfStatus(step, ApprovalStatus.ApprovalSuspended);
                            if (allReviewingNames != null && allReviewingNames.Count() > 0)
                                status = _("For reapproval at approval step {0} of {1}", step.SequenceNumber, howmanySteps);
                            else
                            {
                                allReviewingNames = GetApproverNameOfStatus(step, ApprovalStatus.PendingReview);
                                if (allReviewingNames != null && allReviewingNames.Count() > 0)
                                    status = _("Waiting to be resumed at approval step {0} of {1}", step.SequenceNumber, howmanySteps);
                                else
                                {
                                    string[] allNoDecisionNames = GetApproverNameOfStatus(step, ApprovalStatus.None);
                                    if (allNoDecisionNames != null && allNoDecisionNames.Count() > 0)
                                        status = _("At approval step {0} of {1}", step.SequenceNumber, howmanySteps);
                                }
                            }
                        }
                    }
                }
                // Same caching rule as StatusDetails: a null text is not kept.
                _statusDescription = status;
                return status;
            }
        }

        [ProtoMember(2)]
        public bool InReturn { get; set; }

        [ProtoMember(3)]
        public ApprovalResponsibleDTO Responsible { get; set; }
        /// <summary>
        /// Exposes Responsible through the base IApprover property.
        /// </summary>
        public override IApprover ApprovalResponsible => Responsible;

        [ProtoMember(4)]
        public string ResponsibleName { get; set; }

        [ProtoMember(5)]
        public int? ResponsibleDocId { get; set; }

        [ProtoMember(6)]
        public string Comment { get; set; }

        [ProtoMember(7)]
        public DateTime CreatedDate { get; set; }

        [ProtoMember(8)]
        public DateTime? StartDate { get; set; }

        [ProtoMember(9)]
        public bool AtResponsible { get; set; }

        [ProtoMember(10)]
        public DateTime LastUpdated { get; set; }

        [ProtoMember(11)]
        public string DossierTitle { get; set; }

        [ProtoMember(12)]
        public long? DossierId { get; set; }

        /// <summary>
        /// Both secretariat lists start empty, so lookups such as CurrentSecretariatForManager need
        /// no null check unless null is assigned.
        /// </summary>
        [ProtoMember(13)]
        public List<SecretariatActorDTO> SecretariatActors { get; set; } = new List<SecretariatActorDTO>();

        [ProtoMember(14)]
        public List<SecretariatActorDTO> PossibleCurrentSecretariatActors { get; set; } = new List<SecretariatActorDTO>();

        public ApprovalProcessSearchDTO()
        {
        }

        /// <summary>
        /// First possible current secretariat whose DocId equals managerDocId, or null if none
        /// matches.
        /// </summary>
        public SecretariatActorDTO CurrentSecretariatForManager(int managerDocId)
        {
            return PossibleCurrentSecretariatActors.FirstOrDefault(p => p.DocId == managerDocId);
        }

        public override bool Started
        {
            get { return StartDate.HasValue; }
        }

        /// <summary>
        /// Unknown stands for a missing Deadline and backs none of the public flags, so all three
        /// flags are false then.
        /// </summary>
        private enum OverDueStatus { Unknown, OnTime, BeforeOverDue, OverDue }

        public bool IsOnTime => OverDue == OverDueStatus.OnTime;

        public bool IsOverDue => OverDue == OverDueStatus.OverDue;

        public bool IsBeforeOverDue => OverDue == OverDueStatus.BeforeOverDue;

        /// <summary>
        /// Whole days left, truncated toward zero by the int cast: 2.9 days gives 2, half a day
        /// past the deadline gives 0, and a missing Deadline gives null.
        /// </summary>
        public int? DaysBeforeDeadline => Deadline.HasValue ? (int)(Deadline.Value - DateTime.Now).TotalDays : (int?)null;

        public List<ApprovalProcessSubscriberNotificationItemDTO> Subscribers { get; set; }

        /// <summary>
        /// Compares Deadline with the current local time: more than 7 days ahead is OnTime, later
        /// than now but within 7 days is BeforeOverDue, otherwise OverDue; e.g. 3 days ahead gives
        /// BeforeOverDue.
        /// </summary>
        private OverDueStatus OverDue
        {
            get
            {
                if (!Deadline.HasValue)
                    return OverDueStatus.Unknown;
                if (Deadline > DateTime.Now.AddDays(7))
                    return OverDueStatus.OnTime;
                if (Deadline > DateTime.Now)
                    return OverDueStatus.BeforeOverDue;
                return OverDueStatus.OverDue;
            }
        }

        /// <summary>
        /// Which is the last datetime of activities in the approval process;
        /// </summary>
        public DateTime LastModified
        {
            get
            {
                // Unlike RealLastUpdated there are no null checks: Responsible, Steps and every
                // step's Approvers and Recipients must be non-null, and recipient times count too.
                DateTime modified = LastUpdated;
                if (Responsible.LastUpdated > modified)
                    modified = Responsible.LastUpdated;
                foreach (var step in Steps)
                {
                    foreach (ApprovalActorDTO approver in step.Approvers.Cast<ApprovalActorDTO>())
                    {
                        if (approver.LastUpdated > modified)
                            modified = approver.LastUpdated;
                    }
                    foreach (var audience in step.Recipients)
                    {
                        if (audience.LastUpdated > modified)
                            modified = audience.LastUpdated;
                    }

                }
                return modified;
            }
        }

        /// <summary>
        /// Method returns the Current ApprovalStepDTO
        /// </summary>
        public ApprovalStepDTO GetCurrentStep()
        {
            // First step flagged CurrentStep, or null; Steps must be non-null and hold only
            // ApprovalStepDTO items for Cast to succeed.
            return Steps.Cast<ApprovalStepDTO>().FirstOrDefault(s => s.CurrentStep);
        }



        /// <summary>
        /// Names for StatusDetails: the DisplayTitle of a linked Actor, else ActorName.
        /// </summary>
        private string[] GetApproverDisplayTitleOfStatus(ApprovalStepDTO step, ApprovalStatus approvalStatus)
        {
            Func<ApproverDTO, string> selector = a =>
            {
                return a.Actor == null ? a.ActorName : a.Actor.DisplayTitle;
            };
            return GetApproverOfStatus(step, approvalStatus, selector);
        }

        private string[] GetApproverNameOfStatus(ApprovalStepDTO step, ApprovalStatus approvalStatus)
        {
            Func<ApproverDTO, string> selector = a =>
            {
                return a.Name;
            };
            return GetApproverOfStatus(step, approvalStatus, selector);
        }

        /// <summary>
        /// Keeps the step's approvers with exactly this status, in list order, and projects each
        /// one; returns an empty array, not null, when none match. Every approver must be an
        /// ApproverDTO for Cast to succeed.
        /// </summary>
        private string[] GetApproverOfStatus(ApprovalStepDTO step, ApprovalStatus approvalStatus, Func<ApproverDTO, string> selector)
        {
            return step.Approvers.Cast<ApproverDTO>().Where(a => a.ApprovalStatus == approvalStatus).
                Select(selector).ToArray();
        }
    }
}
