/*
 * Maps an approval step, one ordered stage of an approval process, and gives basic data access for
 * it. ApprovalStep is built or updated from a design-mode Step argument. It loads its approvers
 * and info recipients from their own handlers the first time they are read, and it produces DTOs
 * for the client and for notifications. ApprovalStepHandler reads steps for a process, optionally
 * within a range of sequence numbers, and creates, updates and deletes them through a generic
 * handler.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.ApprovalProcess.Notifications;
using PrivaVia.Product.F2.Common.CurrentUser;
using log4net;
using CuttingEdge.Conditions;
using PrivaVia.Utility;
using PrivaVia.Authenticate.Client;
using PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    [Serializable]
    [Relation("ApprovalStep")]
    public class ApprovalStep : IApprovalStep
    {
        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }
        public long ApprovalProcessId { get; protected set; }
        public override int SequenceNumber { get; set; }
        public DateTime? Deadline { get; protected set; }
        public override VisibilityProfile VisibilityProfile { get; set; }
        public bool CaseAccess { get; set; }
        public SubscribedToApprovalProcessActions SubscribedToActions { get; set; }

        [Mapping(Field.Ignored)]
        public List<Approver> Approvers { get; set; }

        /// <summary>
        /// Loads approvers for this step's Id on the first read unless Approvers was set already,
        /// then keeps them in Approvers. Each read returns a new list, so adding to or removing
        /// from the returned list does not change Approvers.
        /// </summary>
        [Mapping(Field.Ignored)]
        public override List<IApprover> StepApprovers
        {
            get
            {
                if (Approvers == null)
                    Approvers = new ApproverHandler().GetApprovers(Id);
                return new List<IApprover>(Approvers);
            }
        }

        [Mapping(Field.Ignored)]
        public List<ApprovalInfoRecipient> InfoRecipients { get; set; }

        /// <summary>
        /// Works like StepApprovers: recipients are loaded once by step Id and cached in
        /// InfoRecipients, and each read hands back a fresh list.
        /// </summary>
        [Mapping(Field.Ignored)]
        public override List<IApprovalInfoRecipient> StepRecipients
        {
            get
            {
                if (InfoRecipients == null)
                    InfoRecipients = new ApprovalInfoRecipientHandler().GetRecipients(Id);
                return new List<IApprovalInfoRecipient>(InfoRecipients);
            }
        }

        public ApprovalStep()
        {
        }

        /// <summary>
        /// Copies the design-mode step fields onto a new row. The process id and the sequence
        /// number come from the caller, not from the step argument.
        /// </summary>
        public ApprovalStep(long approvalProcessId, int sequenceNumber, SaveDesignModeChangesToProcessArgs.Step step) 
        {
            ApprovalProcessId = approvalProcessId;
            SequenceNumber            = sequenceNumber;
            Deadline = step.Deadline;
            VisibilityProfile = step.VisibilityProfile;
            CaseAccess = step.CaseAccess;
            SubscribedToActions = step.SubscribedToActions ;
        }

        /// <summary>
        /// Overwrites the same fields the constructor sets, except ApprovalProcessId, so a step
        /// cannot move to another process here.
        /// </summary>
        public void UpdateStep(int sequenceNumber, SaveDesignModeChangesToProcessArgs.Step step)
        {
            SequenceNumber = sequenceNumber;
            Deadline = step.Deadline;
            VisibilityProfile = step.VisibilityProfile;
            CaseAccess = step.CaseAccess;
            SubscribedToActions = step.SubscribedToActions;
        }

        public void UpdateSequenceNumber(int sequenceNumber)
        {
            SequenceNumber = sequenceNumber;
        }
        
        /// <summary>
        /// CurrentStep is true only when an id is given and equals this step's Id. For example, Id
        /// 7 with currentStepId 7 gives true, and a null currentStepId gives false. Whether the
        /// step comes after the current one is worked out by the caller and passed in.
        /// </summary>
        public ApprovalStepDTO ToDto(long? currentStepId, bool thisStepIsAfterCurrentStep)
        {
            return new ApprovalStepDTO()
            {
                Id = Id, 
                SequenceNumber = SequenceNumber,
                ThisStepIsAfterCurrentStep = thisStepIsAfterCurrentStep,
                Deadline = Deadline,
                VisibilityProfile = VisibilityProfile,
                CaseAccess = CaseAccess,
                SubscribedToActions = SubscribedToActions,
                CurrentStep = currentStepId.HasValue && Id == currentStepId.Value
            };
        }

        /// <summary>
        /// The notification item carries only the step number and the actions this step is
        /// subscribed to.
        /// </summary>
        public ApprovalProcessStepNotificationItemDTO ToNotificationDTO()
        {
            return new ApprovalProcessStepNotificationItemDTO()
            {
                StepNumber = SequenceNumber,
                NotificationTypes = SubscribedToActions
            };
        }
    }

    internal class ApprovalStepHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ApprovalStepHandler));
        private readonly ICurrentUserInformation CurrentUserInformation;
        private readonly GenericHandler<ApprovalStep> Handler;
        private readonly ApproverHandler ApproverHandler;

        public ApprovalStepHandler()
        {
            // Resolves the current user context from the container when the handler is built.
            CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
            
            Handler = new GenericHandler<ApprovalStep>();
            ApproverHandler = new ApproverHandler();
        }

        #region ApprovalStep methods
        /// <summary>
        /// The lower bound is exclusive and the upper bound is inclusive. For example, from 2 and
        /// to 5 returns steps 3, 4 and 5, and to 2 alone returns steps up to and including 2. The
        /// query sets no row limit (-1) and always sorts by SequenceNumber.
        /// </summary>
        public List<ApprovalStep> GetSteps(long approvalProcessId, int? sequenceNumberFrom = null, int? sequenceNumberTo = null)
        {
            if(sequenceNumberFrom != null && sequenceNumberTo != null)
                return Handler.Read("ApprovalProcessId = @ApprovalProcessId and SequenceNumber > @sequenceNumberFrom and SequenceNumber <= @sequenceNumberTo", new {approvalProcessId, sequenceNumberFrom, sequenceNumberTo}, -1, "SequenceNumber");
            if(sequenceNumberFrom != null)
                return Handler.Read("ApprovalProcessId = @ApprovalProcessId and SequenceNumber > @sequenceNumberFrom", new {approvalProcessId, sequenceNumberFrom}, -1, "SequenceNumber");
            if(sequenceNumberTo != null)
                return Handler.Read("ApprovalProcessId = @ApprovalProcessId and SequenceNumber <= @sequenceNumberTo", new {approvalProcessId, sequenceNumberTo}, -1, "SequenceNumber");
            return Handler.Read("ApprovalProcessId = @ApprovalProcessId", new {approvalProcessId}, -1, "SequenceNumber");
        }

        /// <summary>
        /// Loads the steps of several processes in one call, sorted by SequenceNumber. The 1000 is
        /// passed to the generic handler unchanged.
        /// </summary>
        public List<ApprovalStep> GetStepsByProcessIds(List<long> processIds)
        {
            return Handler.ReadFromIds(processIds, "ApprovalProcessId", 1000, "SequenceNumber");
        }

        public ApprovalStep Get(long id)
        {
            return Handler.Get(id);
        }

        public long CreateNewStep(ApprovalStep step)
        {
            Logger.DebugFormat("Creating new step for approvalprocess with id={0} (sequence number={1})", step.ApprovalProcessId, step.SequenceNumber);
            return (long)Handler.Create(step);
        }

        public ApprovalStep Read(long id, bool useLock = false)
        {
            return Handler.Get(id, useLock);
        }

        public void Update(ApprovalStep step)
        {
            Handler.Update(step);
        }

        public void RemoveStep(long stepId)
        {
            Logger.DebugFormat("Removing step with id={0}", stepId);
            Handler.DeleteById(stepId);
        }

        /// <summary>
        /// Deletes every step of the process at once, without removing each step by id.
        /// </summary>
        public void DeleteStepsOnApprovalProcess(long approvalProcessId)
        {
            Handler.Delete("ApprovalProcessId = @param1", approvalProcessId);
        }

        #endregion
    }
}
